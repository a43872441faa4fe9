/*
 * Binds one calendar folder to a checked flag for a selection list in the wizard, and raises
 * PropertyChanged only when a setter receives a value different from the current one.
 */
using System;
using System.ComponentModel;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard;

public class OutlookCalendarModelItem : INotifyPropertyChanged
{
  bool                              m_isChecked;
  OutlookCalendarFolder             m_outlookCalendarFolder;
  /// <summary>
  /// Starts as a no-op delegate, so raising works with no subscribers, and removing the last real
  /// handler still leaves this no-op in place.
  /// </summary>
  PropertyChangedEventHandler       m_propertyChanged = ( sender, e ) => { };

  public bool IsChecked
  {
    get => m_isChecked;
    set
    {
      if( m_isChecked == value )
        return;

      m_isChecked = value;
      OnPropertyChanged( nameof( IsChecked ) );
    }
  }

  public OutlookCalendarFolder OutlookCalendarFolder
  {
    get => m_outlookCalendarFolder;
    set
    {
      if( m_outlookCalendarFolder == value )
        return;

      m_outlookCalendarFolder = value;
      OnPropertyChanged( nameof( OutlookCalendarFolder ) );
    }
  }

  protected void OnPropertyChanged( string propertyName )
  {
    m_propertyChanged?.Invoke( this, new( propertyName ) );
  }

  /// <summary>
  /// Custom accessors combine handlers into the field so OnPropertyChanged can invoke it directly.
  /// </summary>
  public event PropertyChangedEventHandler? PropertyChanged
  {
    add =>
      m_propertyChanged = ( PropertyChangedEventHandler? )Delegate.Combine( m_propertyChanged, value );
    remove => m_propertyChanged =
                ( PropertyChangedEventHandler? )Delegate.Remove( m_propertyChanged, value );
  }
}
