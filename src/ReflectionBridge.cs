using System;
using System.Reflection;
using System.Reflection.Emit;

#nullable disable
internal class ReflectionBridge
{
  private const int TypeTokenKey = 66630352;
  private const int MethodTokenKey = 44014188;
  private const int ConstructorTokenKey = 472314206;
  private const int FieldTokenKey = 1985720000;

  private static ModuleHandle moduleHandle;

  static ReflectionBridge()
  {
    moduleHandle = typeof(ReflectionBridge).Assembly.ManifestModule.ModuleHandle;
  }

  public static void InvokeFieldBinding(int delegateTypeToken, int methodToken, int fieldToken)
  {
    // Each token is XORed with the key for its kind before resolving. Using another kind's key
    // yields a different token, which fails to resolve or binds the wrong member.
    RuntimeTypeHandle runtimeTypeHandle = moduleHandle.ResolveTypeHandle(delegateTypeToken ^ TypeTokenKey);
    RuntimeMethodHandle runtimeMethodHandle = moduleHandle.ResolveMethodHandle(methodToken ^ MethodTokenKey);
    FieldInfo fieldFromHandle = FieldInfo.GetFieldFromHandle(moduleHandle.ResolveFieldHandle(fieldToken ^ FieldTokenKey));
    Type type = Type.GetTypeFromHandle(runtimeTypeHandle);
    MethodInfo methodInfo = (MethodInfo) MethodBase.GetMethodFromHandle(runtimeMethodHandle);
    BindMethod(fieldFromHandle, type, methodInfo);
  }

  /// <summary>
  /// This works like InvokeFieldBinding, but uses a separately encoded declaring-type token for
  /// context.
  /// </summary>
  public static void InvokeFieldBindingWithType(int delegateTypeToken, int methodToken, int declaringTypeToken, int fieldToken)
  {
    RuntimeTypeHandle runtimeTypeHandle = moduleHandle.ResolveTypeHandle(delegateTypeToken ^ TypeTokenKey);
    FieldInfo fieldFromHandle = FieldInfo.GetFieldFromHandle(moduleHandle.ResolveFieldHandle(fieldToken ^ FieldTokenKey));
    Type type = Type.GetTypeFromHandle(runtimeTypeHandle);
    // The declaring type is resolved as well so that members of generic types resolve against that
    // instantiation.
    MethodInfo methodInfo = (MethodInfo) MethodBase.GetMethodFromHandle(
      moduleHandle.ResolveMethodHandle(methodToken ^ MethodTokenKey),
      moduleHandle.ResolveTypeHandle(declaringTypeToken ^ TypeTokenKey));
    BindMethod(fieldFromHandle, type, methodInfo);
  }

  public static void InvokeConstructorBinding(int delegateTypeToken, int constructorToken, int fieldToken)
  {
    RuntimeTypeHandle runtimeTypeHandle = moduleHandle.ResolveTypeHandle(delegateTypeToken ^ TypeTokenKey);
    RuntimeMethodHandle runtimeMethodHandle = moduleHandle.ResolveMethodHandle(constructorToken ^ ConstructorTokenKey);
    FieldInfo fieldFromHandle = FieldInfo.GetFieldFromHandle(moduleHandle.ResolveFieldHandle(fieldToken ^ FieldTokenKey));
    Type type = Type.GetTypeFromHandle(runtimeTypeHandle);
    ConstructorInfo constructorInfo = (ConstructorInfo) MethodBase.GetMethodFromHandle(runtimeMethodHandle);
    BindConstructor(fieldFromHandle, type, constructorInfo);
  }

  public static void InvokeConstructorBindingWithType(int delegateTypeToken, int constructorToken, int declaringTypeToken, int fieldToken)
  {
    RuntimeTypeHandle runtimeTypeHandle = moduleHandle.ResolveTypeHandle(delegateTypeToken ^ TypeTokenKey);
    FieldInfo fieldFromHandle = FieldInfo.GetFieldFromHandle(moduleHandle.ResolveFieldHandle(fieldToken ^ FieldTokenKey));
    Type type = Type.GetTypeFromHandle(runtimeTypeHandle);
    ConstructorInfo constructorInfo = (ConstructorInfo) MethodBase.GetMethodFromHandle(
      moduleHandle.ResolveMethodHandle(constructorToken ^ ConstructorTokenKey),
      moduleHandle.ResolveTypeHandle(declaringTypeToken ^ TypeTokenKey));
    BindConstructor(fieldFromHandle, type, constructorInfo);
  }

  /// <summary>
  /// Static targets are bound directly to the field's own type. Other targets get a stub whose
  /// signature is the target's parameters with the receiver added in front.
  /// </summary>
  private static void BindMethod(FieldInfo fi, Type type, MethodInfo mi)
  {
    if (mi.IsStatic)
    {
      // The null target works only because the field is static.
      fi.SetValue(null, Delegate.CreateDelegate(fi.FieldType, mi));
      return;
    }

    ParameterInfo[] parameters = mi.GetParameters();
    int length = parameters.Length + 1;
    Type[] types = new Type[length];
    // A value-type receiver is taken by reference so the call runs on the caller's instance, not a
    // copy. Reference-type receivers are typed as object.
    types[0] = mi.DeclaringType.IsValueType
      ? mi.DeclaringType.MakeByRefType()
      : typeof(object);
    for (int index = 1; index < length; index++)
    {
      types[index] = parameters[index - 1].ParameterType;
    }

    DynamicMethod dynamicMethod =
      new DynamicMethod(string.Empty, mi.ReturnType, types, type, true);
    ILGenerator iLGenerator = dynamicMethod.GetILGenerator();
    iLGenerator.Emit(OpCodes.Ldarg_0);
    EmitLoadArguments(iLGenerator, 1, length);
    // Callvirt is emitted only when the field has assembly (internal) access; otherwise Call is
    // emitted. A target taking two parameters gives a stub with three: Ldarg_0 for the receiver,
    // then 1 and 2.
    iLGenerator.Emit(
      fi.IsAssembly ? OpCodes.Callvirt : OpCodes.Call,
      mi);
    iLGenerator.Emit(OpCodes.Ret);
    fi.SetValue(null, dynamicMethod.CreateDelegate(type));
  }

  /// <summary>
  /// The stub takes exactly the constructor's parameters and returns the new declaring-type
  /// instance through Newobj.
  /// </summary>
  private static void BindConstructor(FieldInfo fi, Type type, ConstructorInfo ci)
  {
    ParameterInfo[] parameters = ci.GetParameters();
    int length = parameters.Length;
    Type[] types = new Type[length];
    for (int index = 0; index < length; index++)
    {
      types[index] = parameters[index].ParameterType;
    }

    DynamicMethod dynamicMethod =
      new DynamicMethod(string.Empty, ci.DeclaringType, types, type, true);
    ILGenerator iLGenerator = dynamicMethod.GetILGenerator();
    EmitLoadArguments(iLGenerator, 0, length);
    iLGenerator.Emit(OpCodes.Newobj, ci);
    iLGenerator.Emit(OpCodes.Ret);
    fi.SetValue(null, dynamicMethod.CreateDelegate(type));
  }

  /// <summary>
  /// This loads arguments from start up to but not including end. Indexes 0 to 3 use the short
  /// opcodes. Higher indexes use Ldarg_S, whose byte operand limits the index to 255.
  /// </summary>
  private static void EmitLoadArguments(
    ILGenerator generator,
    int start,
    int end)
  {
    for (int index = start; index < end; ++index)
    {
      switch (index)
      {
        case 0:
          generator.Emit(OpCodes.Ldarg_0);
          continue;
        case 1:
          generator.Emit(OpCodes.Ldarg_1);
          continue;
        case 2:
          generator.Emit(OpCodes.Ldarg_2);
          continue;
        case 3:
          generator.Emit(OpCodes.Ldarg_3);
          continue;
        default:
          generator.Emit(OpCodes.Ldarg_S, (byte) index);
          continue;
      }
    }
  }
}
