/*
 * Exposes an OpenAccess job to script code. Five read-only properties pass straight through to the
 * job supplied at construction, and RunCommand posts a host command to that job.
 */
using ixrinia.Objects;
using ixrinia.OpenAccess;
using ixrinia.Utilities;
using System;
using System.ComponentModel;

namespace ixrinia.ApplicationContext
{
    [ObjectClass(ObjectClass.OpenAccess)]
    [DisplayName("OpenAccess")]
    public class OpenAccessObject
    {
        /// <summary>
        /// Each property reads the job afresh on every access; nothing is cached here.
        /// </summary>
        private readonly IOpenAccessJob m_OpenAccessJob;

        public OpenAccessObject(IOpenAccessJob openAccessJob)
        {
            m_OpenAccessJob = openAccessJob;
        }

        [PropertyCode(OpenAccessPropertyCodes.JOBNAME)]
        [DefaultValue("")]
        [ReadOnly(true)]
        public string JobName => m_OpenAccessJob.JobName;

        [PropertyCode(OpenAccessPropertyCodes.JOBNUMBER)]
        [DefaultValue("")]
        [ReadOnly(true)]
        public string JobNumber => m_OpenAccessJob.JobNumber;

        [PropertyCode(OpenAccessPropertyCodes.SYSTEMNAME)]
        [DefaultValue("")]
        [ReadOnly(true)]
        public string SystemName => m_OpenAccessJob.SystemName;

        /// <summary>
        /// UserName is taken from the job's JobUser.
        /// </summary>
        [PropertyCode(OpenAccessPropertyCodes.USERNAME)]
        [DefaultValue("")]
        [ReadOnly(true)]
        public string UserName => m_OpenAccessJob.JobUser;

        [PropertyCode(OpenAccessPropertyCodes.VERSION)]
        [DefaultValue("")]
        [ReadOnly(true)]
        public string Version => m_OpenAccessJob.Version;

        [NewlookMethod]
        public void RunCommand(string command)
        {
            // A null or empty command is rejected before it reaches the job; a whitespace-only
            // command is passed through.
            if (string.IsNullOrEmpty(command))
            {
                throw new NewlookRuntimeException("No command specified.");
            }

            try
            {
                m_OpenAccessJob.PostCommand(command);
            }
            catch (Exception ex)
            {
                // Any failure from PostCommand is rethrown as NewlookRuntimeException with its
                // message appended; the original exception is not attached as an inner exception.
                throw new NewlookRuntimeException("Unable to execute host command.\n" + ex.Message);
            }
        }
    }
}
