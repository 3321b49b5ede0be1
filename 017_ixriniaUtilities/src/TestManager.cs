/*
 * Builds an observable list of tests from the user's documents folder. TestManager creates one
 * Test per subdirectory. Each Test takes its name from the directory's last path segment and reads
 * the first *.nll file in it. Every line of that file becomes a TestScreen, which derives a
 * results file name and display name from the line. Refresh rebuilds the list in place, so bound
 * views keep the same collection instance.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;

namespace ixrinia.Utilities
{
    public class TestManager
    {
        ObservableCollection<Test> m_testCollection = new ObservableCollection<Test>();
        public TestManager()
        {
            LoadTests();
        }
        public ObservableCollection<Test> Tests
        {
            get
            {
                return m_testCollection;
            }
        }
        private void LoadTests()
        {
           // Tests live under the user's documents folder in ixrinia\Tests, one subdirectory per
           // test; if the folder is missing the list stays empty.
           string directory =  Environment.GetFolderPath(Environment.SpecialFolder.Personal);
           directory = directory + "\\ixrinia\\Tests";

           if(System.IO.Directory.Exists(directory)){
               string[] testdirectories = System.IO.Directory.GetDirectories(directory);
               foreach(string testdirectory in testdirectories){
                  m_testCollection.Add(new Test(testdirectory));
               }
           }
        }
       /// <summary>
       /// Clear raises a Reset notification, then each reloaded test raises its own Add
       /// notification.
       /// </summary>
       public void Refresh()
       {
           m_testCollection.Clear();
           LoadTests();
       }
    }
    public class Test
    {
        string m_Name;
        ObservableCollection<TestScreen> m_Screens;
        public string Name
        {
            get
            {
                return m_Name;
            }
        }
        /// <summary>
        /// Created on first access, so the constructor's Add calls fill a fresh collection.
        /// </summary>
        public ObservableCollection<TestScreen> Screens
        {
            get
            {
                if (m_Screens == null)
                {
                    m_Screens = new ObservableCollection<TestScreen>();
                }
                return m_Screens;
            }
        }
        public Test(string testlocation)
        {
            // With no backslash the index is -1 and the whole string becomes the name; for example
            // "...\Tests\Login" gives "Login".
            int index = testlocation.LastIndexOf("\\");
            m_Name = testlocation.Substring(index + 1,testlocation.Length-index-1);

            // Only the first *.nll match is read; a directory without one makes the [0] index
            // throw IndexOutOfRangeException, which reaches the caller of the TestManager
            // constructor or of Refresh.
            StreamReader reader = new StreamReader(System.IO.Directory.GetFiles(testlocation, "*.nll")[0]);
            string line = "";
            while ((line = reader.ReadLine()) != null)
            {
                // Every line, blank ones included, becomes a screen, in file order.
                this.Screens.Add(new TestScreen(line));
            }
            reader.Close();
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class TestScreen
    {
        string m_ResultsFile;
        string m_ScreenFile;
        string m_ScreenName;

        public TestScreen(string strLine)
        {
            m_ScreenFile = strLine;
            // For example "main.scr" gives "main.scr.xml".
            m_ResultsFile = strLine + ".xml";
            // Drops the last three characters, so "main.scr" gives "main." and lines shorter than
            // three characters give an empty name.
            m_ScreenName = strLine.Substring(0, Math.Max(0, strLine.Length - 3));
        }

        public string ScreenFile
        {
            get { return m_ScreenFile; }    
        }
        public string ResultsFile
        {
            get { return m_ResultsFile; }    
        }
        public string ScreenName
        {
            get { return m_ScreenName; }    
        }

        public override string ToString()
        {
            return m_ScreenName;
        }
    }
}
