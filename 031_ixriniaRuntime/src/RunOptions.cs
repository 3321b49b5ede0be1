using ixrinia.Repository.Interfaces;

namespace ixrinia.Runtime
{
    public struct RunOptions
    {
        /// <summary>
        /// Read through LabelOrFunction, so a null here, as in default(RunOptions), reads as the
        /// empty label.
        /// </summary>
        private string m_LabelOrFunction;

        /// <summary>
        /// The label to start execution
        /// </summary>
        public string LabelOrFunction
        {
            get
            {
                return m_LabelOrFunction ?? string.Empty;
            }
            private set => m_LabelOrFunction = value;
        }
        
        /// <summary>
        /// An <see cref="RuntimeXmlObject"/> event to handle
        /// </summary>
        public EventId? Event
        {
            get;
        }
        
        /// <summary>
        /// Start execution in step (into) mode
        /// </summary>
        public bool StepInto
        {
            get;
        }
              
        /// <summary>
        /// Arguments to pass to a function
        /// </summary>
        public object[] Args
        {
            get;
        }

        /// <summary>
        /// Controls how script execution will proceed when <see cref="IRuntime.Run(string)" /> is called
        /// </summary>
        /// <param name="labelOrFunction">the label to execute</param>
        /// <param name="event">indicates the event to process</param>
        /// <param name="stepInto">whether the script should execute in step (into) mode</param>
        /// <param name="args">any arguments to pass the function</param>
        public RunOptions(string labelOrFunction = "", EventId? @event = null, bool stepInto = false, object[] args = null)
        {
            // In a struct constructor every field must be assigned before members are used.
            // Resetting this zeroes them all, so the property setters below can run.
            this = new RunOptions();
            LabelOrFunction = labelOrFunction;
            Event = @event;
            StepInto = stepInto;
            Args = args;
        }

        public override bool Equals(object obj)
        {
            if (obj is RunOptions)
            {
                RunOptions options = (RunOptions)obj;
                return Equals(options);
            }

            return false;
        }

        public bool Equals(RunOptions runOptions)
        {
            // Args is left out of equality, so options that differ only in arguments compare
            // equal. GetHashCode leaves it out too.
            return (LabelOrFunction == runOptions.LabelOrFunction)
                   && Event == runOptions.Event
                   && StepInto == runOptions.StepInto;
        }

        public override int GetHashCode()
        {
            // A null Event hashes as 0.
            return 0x25 ^ LabelOrFunction.GetHashCode() ^ Event.GetHashCode() ^ StepInto.GetHashCode();
        }

        public static bool operator ==(RunOptions c1, RunOptions c2)
        {
            return c1.Equals(c2);
        }

        public static bool operator !=(RunOptions c1, RunOptions c2)
        {
            return !c1.Equals(c2);
        }
    }
}
