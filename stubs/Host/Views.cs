// Stand-in for the host client: the base of the plug-ins' WPF views. Plain, not the real host.
namespace Finkit.ManicTime.Client.Main.Views
{
    public class ViewControl : System.Windows.Controls.UserControl
    {
    }
}
