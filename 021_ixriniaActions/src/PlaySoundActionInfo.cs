/*
 * Implements the PlaySound action, flagged LimitedAvailability. The sound choice (default
 * SndDefault) and the wait flag (default "No") are evaluated as expressions, and the wave file as
 * text. All three go to the system object's PlaySound, and any exception is rethrown as
 * CallToComponentFailed.
 */
using ixrinia.ApplicationContext;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;

namespace ixrinia.Actions
{
    [NewlookAction]
    public class PlaySoundActionInfo : ActionInfo
    {
        public PlaySoundActionInfo() : base("PlaySound",
            (uint) ActionFlags.LimitedAvailability,
            new ActionParameterInfo("Sound", 0, 0, 528, "@Sounds"), 
            new ActionParameterInfo("Wave file", 0, 0, 4104),
            new ActionParameterInfo("Wait", 0, 0, 552))
        {
        }

        public override void InitialiseParameters(Action action)
        {
            action.Parameters[0].Value = "SndDefault";

            action.Parameters[1].Value = "";

            action.Parameters[2].Value = "No";
        }

        public override void Execute(MacroRuntime runtime, Macro macro, Action action)
        {
            ISystemObject system = runtime.RuntimeEnvironment.Globals.SystemObject();
            Value sound = runtime.CalculateExpression(action.Parameters[0].Value, 0);
            // The wave file is always evaluated and passed, whatever the sound value is, even when
            // it is empty.
            Value wavefile = runtime.CalculateText(action.Parameters[1].Value, 1);
            Value wait = runtime.CalculateExpression(action.Parameters[2].Value, 2);

            try
            {
                system.PlaySound(sound, wavefile, wait);
            }
            catch (System.Exception exception)
            {
                // The ActionException receives the caught exception's InnerException and message.
                throw new ActionException(RuntimeErrors.CallToComponentFailed, exception.InnerException, exception.Message);
            }
        }
    }
}
