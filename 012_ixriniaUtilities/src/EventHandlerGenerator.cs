using System;
using System.Reflection;
using System.Reflection.Emit;

namespace ixrinia.Utilities
{
public static class EventHandlerGenerator
{
/// <summary>
/// Builds a delegate of eventHandlerType that packs the event arguments into an object array and
/// calls methodToInvoke with that array and methodInvoker. Only delegates returning void are
/// accepted, and methodInvoker must not be null because its runtime type is read.
/// </summary>
public static Delegate CreateDelegate(Type eventHandlerType, MethodInfo methodToInvoke, object methodInvoker)
{
//get the Invoke method because delegates are callable types
//it gets the signature of the delegate from the type
MethodInfo invokeMethod= eventHandlerType.GetMethod("Invoke");
//only allow event handlers - we need to return void because EventHandler must be void
if (invokeMethod.ReturnParameter.ParameterType!=typeof(void))
{
throw new ApplicationException("Delegate has a return type. This only supprts event handlers that are void");
}
//get the parameters which we will use to get the parameter types that are the runtime's type
ParameterInfo[] delegateParameters=invokeMethod.GetParameters();
// One extra slot for the invoker; for EventHandler(sender, e) this gives {invoker type, object,
// EventArgs}, three entries.
Type[] handlerParameters= new Type[delegateParameters.Length+1];
//always use the methodInvoker as the first parameter - the parameters to the dynamic method then can't reference the methodInvoker
handlerParameters[0]=methodInvoker.GetType();

//other parameters used to allow the dynamic method to invoke whatever handler is being passed in
for (int i=0;i<delegateParameters.Length;i++)
{
handlerParameters[i+1]=delegateParameters[i].ParameterType;
}
//now create the dynamic Method
DynamicMethod dynamicMethod= new DynamicMethod("",null,handlerParameters,typeof(EventHandlerGenerator));
//get the il generator
ILGenerator il= dynamicMethod.GetILGenerator();
//the object[] that represents the parameters
LocalBuilder locBuilder= il.DeclareLocal(typeof(object[]));
//the first local builder
il.Emit(OpCodes.Ldc_I4, delegateParameters.Length+1);
// The array has one more slot than the event has arguments; slot 0 stays null and arguments fill
// slots 1 to n.
il.Emit(OpCodes.Newarr, typeof(object));
il.Emit(OpCodes.Stloc, locBuilder);
//need to skip the first parameter so loop starts at 1
for (int i=1;i<delegateParameters.Length+1;i++)
{
il.Emit(OpCodes.Ldloc, locBuilder);
//this is the index into the object[]
il.Emit(OpCodes.Ldc_I4,i);
//argument 0 is the implicit ref to methodInvoker!
il.Emit(OpCodes.Ldarg, i);
//store the reference from Arg[i] into the object[] at index i
//warning - for value types that can't be assigned null, this is a problem
//and you need to use box them using the Box IL
il.Emit(OpCodes.Stelem_Ref);
}
//the next section builds the parameters to pass to the methodInvoker
il.Emit(OpCodes.Ldloc, locBuilder);
//all methodInvokers are instance methods - load this
il.Emit(OpCodes.Ldarg_0);
//generates the code to invoke the passed in method
il.EmitCall(OpCodes.Call, methodToInvoke, null);
//method invokers always return the value the handler returned - which is always void
//because this is an event handler
il.Emit(OpCodes.Pop);
//return void
il.Emit(OpCodes.Ret);
// Binding to methodInvoker fills the first parameter, so the returned delegate has exactly the
// event handler's own signature.
return dynamicMethod.CreateDelegate(eventHandlerType, methodInvoker);
}
}
}
