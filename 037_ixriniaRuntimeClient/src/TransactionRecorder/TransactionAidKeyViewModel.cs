/*
 * Presents a recorded transaction path as a recorder tree item, reading its name and aid key
 * straight from the wrapped model and picking a tooltip for it.
 */
using ixrinia.Repository;
using ixrinia.Resources;
using System.Diagnostics;

namespace ixrinia.RuntimeClient.TransactionRecorder
{
    [DebuggerDisplay("TransactionAidKeyViewModel({Name}, AidKey={AidKey})")]
    public class TransactionAidKeyViewModel : TransactionItemViewModelBase
    {
        public TransactionPath Path => (TransactionPath)Model;
        public string Name => Path.Name;
        public string AidKey => Path.AidKey;

        public override string ToolTip
        {
            get
            {
                // Precedence: a validation error hides the aid key, and a null or empty aid key
                // falls back to the generic path text.
                if (FirstError != null)
                    return FirstError;
                if (!string.IsNullOrEmpty(AidKey))
                    return string.Format(UIStrings.TransactionAidKey, AidKey);
                return UIStrings.TransactionPath;
            }
        }

        public TransactionAidKeyViewModel(TransactionPath path)
            : base(path)
        {
        }
    }
}
