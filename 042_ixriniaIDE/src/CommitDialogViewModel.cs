/*
 * Holds the author and description text for a commit dialog as plain get/set properties, both
 * starting as empty strings rather than null.
 */
namespace ixrinia.IDE
{
    public class CommitDialogViewModel
    {
        public CommitDialogViewModel()
        {
            _author="";
            _description="";
        }
        private string _description;
        public string Author
        {
            get{return _author;}
            set{_author = value;}
        }
        private string _author;

        public string Description
        {
            get{return _description;}
            set{_description = value;}
        }
    }
}
