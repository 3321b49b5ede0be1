/*
 * Captures the event expression, event id, form name and control name from an EventQueueItem when
 * constructed, so the message can say where a runtime error happened. Message appends labelled,
 * tab-separated lines after the base message.
 */
using System;
using System.Text;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.Runtime;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
    public class EventQueueItemException : NewlookRuntimeEnumException<RuntimeErrors>
    {
        public string SourceName { get; }
        public string FormName { get; }
        public string ControlName { get; }
        public EventId? Event { get; }

        public string EventName => Event?.EventName ?? string.Empty;

        public EventQueueItemException(RuntimeErrors runtimeErrorCode, EventQueueItem item, params string[] args)
            : base(runtimeErrorCode, args)
        {
            SourceName = item.Value;
            Event = item.Event;
            // Both start empty: FormName stays empty without a screen, and ControlName without a
            // field index inside the screen's field list.
            FormName = ControlName = string.Empty;

            IScreen screen = item.EventScreen;

            if (screen != null)
            {
                if (screen.ScreenID != null)
                {
                    FormName = screen.ScreenID.Name;
                }
                else
                {
                    // A screen with neither ID nor name is reported as UIStrings.CurrentForm.
                    FormName = !string.IsNullOrWhiteSpace(screen.Name) ? screen.Name : UIStrings.CurrentForm;
                }

                // The bounds check keeps -1 or an out-of-range index from throwing while the
                // exception itself is being built.
                if (item.FieldIndex >= 0 && item.FieldIndex < screen.Fields.Count)
                {
                    IField field = screen.Fields[item.FieldIndex];
                    ControlName = ObjectMetaInfo.GetName(field);
                }
            }
        }

        public override string Message
        {
            get
            {
                StringBuilder buffer = new StringBuilder();

                if (!string.IsNullOrWhiteSpace(base.Message))
                {
                    // Each base line is re-added with AppendLine so the labelled lines below start
                    // on a fresh line.
                    foreach (string line in base.Message.Split('\n'))
                    {
                        buffer.AppendLine(line);
                    }
                }

                if (!string.IsNullOrEmpty(SourceName))
                    buffer.AppendLine(UIStrings.SourcePrefix + "	" + SourceName);

                // The form line is always written, using UIStrings.Unknown when empty; the source,
                // control and event lines only appear when they have text.
                string formName = !string.IsNullOrWhiteSpace(FormName) ? FormName : UIStrings.Unknown;

                buffer.AppendLine(UIStrings.FormPrefix + "	" + formName);

                if (!string.IsNullOrWhiteSpace(ControlName))
                    buffer.AppendLine(UIStrings.ControlPrefix + "	" + ControlName);

                if (!string.IsNullOrWhiteSpace(EventName))
                    buffer.AppendLine(UIStrings.EventPrefix + "	" + EventName);

                return buffer.ToString();
            }
        }
    }
}
