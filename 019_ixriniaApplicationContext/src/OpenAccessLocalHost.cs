/*
 * Loads a file as Open Access job data when JobData.IsOpenAccessNL accepts its name; otherwise it
 * loads the file the way the base local host does.
 */
using ixrinia.Communications;
using ixrinia.OpenAccess;

namespace ixrinia.ApplicationContext
{
    public class OpenAccessLocalHost : LocalHost
    {
        public OpenAccessLocalHost(string filename) : base(filename)
        {
        }

        protected override HostScreenData CreateFromFile(string filename)
        {
            if (JobData.IsOpenAccessNL(filename))
            {
                return JobData.LoadFromFile(filename);
            }

            return base.CreateFromFile(filename);
        }
    }
}
