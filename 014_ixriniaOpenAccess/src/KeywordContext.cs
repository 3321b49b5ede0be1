/*
 * Bundles what keyword handling works on: the job data, the keyword, the host screen and the
 * record format data. The job and logger are not stored but read through JobData on each access.
 * The derived context adds a host field and its record format field data. Its copy constructor
 * builds a context for a different keyword that shares the job, screen, field and format data of
 * an existing context.
 */
using ixrinia.Recognition;
using JetBrains.Annotations;

namespace ixrinia.OpenAccess
{
    public class KeywordContext
    {
        public JobData JobData { get; }

        [NotNull]
        public OpenAccessJobBase Job => JobData.OpenAccessJob;

        [NotNull]
        public Utilities.Logging.ILogger Logger => Job.Logger;
        [NotNull]
        public HostScreen Screen { get; }

        [NotNull]
        public Keyword Keyword { get; private set; }

        public bool IsActive { get; set; }

        public RecordFormatData RecordFormatData { get; }

        public KeywordContext(JobData jobData, Keyword keyword, HostScreen screen, RecordFormatData fmtData)
        {
            Keyword = keyword;
            JobData = jobData;
            Screen = screen;
            RecordFormatData = fmtData;
        }
    }

    public class RecordFormatFieldKeywordcontext : KeywordContext
    {
        [NotNull]
        public HostField Field { get; }

        public RecordFormatFieldData RecordFormatFieldData { get; }

        public RecordFormatFieldKeywordcontext(JobData jobData, Keyword keyword, HostScreen screen, HostField field, RecordFormatData fmtData, RecordFormatFieldData fldData)
            : base(jobData, keyword, screen, fmtData)
        {
            Field = field;
            RecordFormatFieldData = fldData;
        }
        /// <summary>
        /// Only the keyword changes; every other value is taken from copy.
        /// </summary>
        public RecordFormatFieldKeywordcontext(Keyword keyword, RecordFormatFieldKeywordcontext copy)
            : this(copy.JobData, keyword, copy.Screen, copy.Field, copy.RecordFormatData, copy.RecordFormatFieldData)
        { }
    }
}
