/*
 * Represents a host message with its message file, id, text and help text. A message can be built
 * from plain text, from a file, id and text, from an XML msg element, or by copying another
 * message. Every constructor except the copy constructor runs ExtractHelpText, which splits the
 * text at the " &H " marker into visible text and help text and turns the &N, &B and &P codes in
 * the help part into line breaks. Format replaces the &1 to &3 placeholders. BuildUrlSuffix builds
 * a web service query path from a job number, a message file and an id, filling in a default
 * library and message file.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace ixrinia.OpenAccess
{
    public class Message
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Message"/> class.
        /// </summary>
        /// <param name="text">The message text.</param>
        public Message(string text)
        {
            File = "";
            Id = "";
            Text = text;
            HelpText = "";
            IsFromMessageSubfile = false;

            ExtractHelpText();
        }

        public Message(string file, string id, string text)
        {
            File = file;
            Id = id;
            Text = text;
            HelpText = "";
            IsFromMessageSubfile = false;

            ExtractHelpText();
        }

        public Message(XElement msgElement)
        {
            if (msgElement == null)
                throw new ArgumentNullException("msgElement");

            File = msgElement.Attribute("file")?.Value ?? string.Empty;

            // When there is no '?', the whole url is used as the query string.
            var urlAtt = msgElement.Attribute("url")?.Value;
            var queryString = urlAtt?.Split('?')
                .LastOrDefault();

            // The url is read only when the file attribute is missing or empty. For example, a url
            // of x?msgfile=M&id=1 gives File M.
            if (string.IsNullOrEmpty(File) && !string.IsNullOrEmpty(queryString))
            {
                // When msgfile appears more than once, only its first value is used.
                var args = System.Web.HttpUtility.ParseQueryString(queryString);
                var keys = args.GetValues("msgfile");
                if (keys != null && keys.Length > 0)
                    File = keys.First();
            }

            Id = msgElement.Attribute("id")?.Value ?? string.Empty;
            Text = msgElement.Attribute("text")?.Value ?? string.Empty;
            HelpText = "";

            ExtractHelpText();
        }

        /// <summary>
        /// Does not rerun ExtractHelpText, so text and help text stay split exactly as in the
        /// source.
        /// </summary>
        public Message(Message copy)
        {
            File = copy.File;
            Id = copy.Id;
            Text = copy.Text;
            HelpText = copy.HelpText;
            IsFromMessageSubfile = copy.IsFromMessageSubfile;
        }

        /// <summary>
        /// msgFile may take the form LIB/FILE, split at the first '/'. Without a slash the whole
        /// value is the file and the library defaults to QSYS, and an empty value gives QSYS and
        /// QCPFMSG. For example, MYLIB/MYMSG gives lib=MYLIB&amp;msgfile=MYMSG. All values are
        /// appended as given.
        /// </summary>
        public static string BuildUrlSuffix(string jobNumber, string msgFile, string msgId)
        {
            string file = "";
            string msg = msgFile;
            const string defaultLibrary = "QSYS";
            const string defaultMessageFile = "QCPFMSG";

            if (!string.IsNullOrEmpty(msg))
            {
                var index = msg.IndexOf('/');
                if (index != -1)
                {
                    file = msg.Substring(0, index);
                    msg = msg.Substring(index + 1);
                }
            }

            if (string.IsNullOrEmpty(file))
            {
                file = defaultLibrary;
            }

            if (string.IsNullOrEmpty(msg))
            {
                msg = defaultMessageFile;
            }

            var request = new StringBuilder();
            request.Append("webservices/OAGetDDSmsg.php?");
            request.Append("jobNbr=");
            request.Append(jobNumber);
            request.Append("&msgid=");
            request.Append(msgId);
            request.Append("&lib=");
            request.Append(file);
            request.Append("&msgfile=");
            request.Append(msg);

            return request.ToString();
        }

        public string BuildUrlSuffix(string jobNumber)
        {
            return BuildUrlSuffix(jobNumber, File, Id);
        }

        public string Format(string arg1)
        {
            return Format(arg1, "", "");
        }

        public string Format(string arg1, string arg2)
        {
            return Format(arg1, arg2, "");
        }

        /// <summary>
        /// Each '&amp;' followed by a character is replaced, together with that character, by arg1,
        /// arg2 or arg3 for '1' to '3', or by nothing for any other character. An '&amp;' at the
        /// very end stays. For example, "File &amp;1 in &amp;2" with A and B gives "File A in B".
        /// </summary>
        public string Format(string arg1, string arg2, string arg3)
        {
            var str = new StringBuilder(Text);
            for (var i = 0; i < str.Length; i++)
            {
                if (str[i] == '&' && i + 1 < str.Length)
                {
                    var sub = "";
                    switch (str[i + 1])
                    {
                        case '1':
                            sub = arg1;
                            break;
                        case '2':
                            sub = arg2;
                            break;
                        case '3':
                            sub = arg3;
                            break;
                    }
                    const int length = 2;
                    str.Remove(i, length);
                    str.Insert(i, sub);
                    // Together with the loop's i++, this moves scanning just past the inserted
                    // text, so '&' inside an argument is not expanded. With an empty substitution,
                    // i stays on the character that followed the removed pair, so that character
                    // is checked next.
                    i += sub.Length - 1;
                }
            }
            return str.ToString();
        }

        #region Private methods

        /// <summary>
        /// Only the first " &amp;H " splits the text, and the marker with its spaces is removed.
        /// &amp;B becomes a line break plus two spaces, and &amp;P a line break plus four. For
        /// example, "Error &amp;H Cause&amp;NFix" gives Text "Error" and HelpText "Cause", a line
        /// break, then "Fix".
        /// </summary>
        void ExtractHelpText()
        {
            const string helpIndicator = " &H ";
            const int helpIndicatorLen = 4;

            var index = Text.IndexOf(helpIndicator, StringComparison.Ordinal);
            if (index != -1)
            {
                HelpText = Text.Substring(index + helpIndicatorLen);
                Text = Text.Substring(0, index);

                HelpText = HelpText.Replace("&N", "\r\n");
                HelpText = HelpText.Replace("&B", "\r\n  ");
                HelpText = HelpText.Replace("&P", "\r\n    ");
            }
        }

        #endregion

        public string File { get; set; }
        public string Id { get;  set; }
        public string Text { get; set; }
        public string HelpText { get;  set; }

        /// <summary>
        /// The text constructors set this to false and the copy constructor copies it; nothing in
        /// this class sets it to true.
        /// </summary>
        public bool IsFromMessageSubfile { get; set; }
    }
}
