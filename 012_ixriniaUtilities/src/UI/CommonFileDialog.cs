/*
 * Wraps the WPF Open and Save file dialogs, chosen once at construction, behind a single settings
 * surface. Callers add FileFilter entries and set options, then call the Show method matching the
 * dialog kind; the other Show method throws. Each Show call builds the filter string from the
 * list, checks the initial directory, shows the dialog modally and restores the process current
 * directory afterwards. On success the chosen file's folder is stored in a static shared by every
 * instance, so later dialogs anywhere in the application start there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime;
using System.Text;
using System.Windows;
using Microsoft.Win32;

namespace ixrinia.Utilities.UI
{
	public class CommonFileDialog
	{
		/// <summary>
		/// Shared across all instances; starts at DataPathResolver.BasePath and is updated after
		/// each successful Show call.
		/// </summary>
		private static          string          s_InitialDirectory = DataPathResolver.BasePath;
		#region Response Parameter

		public class FileFilter
		{
			private string display;
			private string extension;

			public string Display
			{
				get { return display; }
			}
			public string Extension
			{
				get { return extension; }
			}

			public FileFilter(string display, string extension)
			{
				this.display   = display;
				this.extension = extension;
			}
		}
		#endregion

		#region Setup

		#region Instance Data

		FileDialog             m_FileDialog  = null;
		List<FileFilter>       m_Filters     = new List<FileFilter>();

		#endregion // Instance Data

		#region Constructor

		/// <summary>
		/// Any action other than Open produces a SaveFileDialog.
		/// </summary>
		public CommonFileDialog(FileDialogAction fileDialogAction = FileDialogAction.Open)
		{
			if (fileDialogAction == FileDialogAction.Open)
			{
				m_FileDialog = new OpenFileDialog();
			}
			else                        // FileDialogAction.Save
			{
				m_FileDialog = new SaveFileDialog();
			}

			m_FileDialog.InitialDirectory = s_InitialDirectory;
		}

		#endregion // Constructor

		#region Settings

		public List<FileFilter> Filters => m_Filters;

		public string Title
		{
			set => m_FileDialog.Title = value;
		}

		public string InitialDirectory
		{
			set => m_FileDialog.InitialDirectory = value;
		}

		/// <summary>
		/// Selects the first filter whose Extension equals the value exactly, converting the
		/// zero-based list index to the dialog's one-based FilterIndex: with two filters where the
		/// second matches, FilterIndex becomes 2. Filters must be added before this is set, or no
		/// filter is selected.
		/// </summary>
		public string DefaultExtension
		{
			set
			{
				m_FileDialog.DefaultExt = value;
				if (m_Filters != null)
				{
					for (int i = 0; i < m_Filters.Count; i++)
					{
						if (m_Filters[i].Extension == value)
						{
							m_FileDialog.FilterIndex = i + 1;
							break;
						}
					}
				}
			}
		}

		public string FileName
		{
			get => m_FileDialog.FileName;
			set => m_FileDialog.FileName = value;
		}

		/// <summary>
		/// Null for a save dialog.
		/// </summary>
		public string[] FileNames => m_FileDialog is OpenFileDialog dialog ? dialog.FileNames : (string[])null;

		public bool MultiSelect
		{
			// Always false, and the setter does nothing, for a save dialog.
			get => (m_FileDialog is OpenFileDialog) && ((OpenFileDialog)m_FileDialog).Multiselect;
			set
			{
				if (m_FileDialog is OpenFileDialog)
				{
					((OpenFileDialog)m_FileDialog).Multiselect = value;
				}
			}
		}

		#endregion // Settings

		#endregion // Setup

		#region Public Methods

		#region Open File Dialog

		public bool ShowOpenDialog(Window owner)
		{
			OpenFileDialog openFileDialog = m_FileDialog as OpenFileDialog;
			if (openFileDialog == null)
			{
				throw new InvalidOperationException("Specify FileDialogAction.Open during initialization");
			}

			bool? result = false;

			// The current directory is saved here and restored in finally, so any change the
			// dialog makes to it is undone even when ShowDialog throws.
			string currentPath = Directory.GetCurrentDirectory();

			SetFileFilters();

			openFileDialog.CheckFileExists = true;

			CheckInitialDirectory(openFileDialog);

			try
			{
				result = openFileDialog.ShowDialog(owner);
			}
			finally
			{
				Directory.SetCurrentDirectory(currentPath);
			}

			// Only a true result counts as success; false and null both make the method return
			// false.
			if (result.HasValue && result.Value)
			{
				s_InitialDirectory = Path.GetDirectoryName((openFileDialog).FileName);
			}

			return result.HasValue && result.Value;
		}

		#endregion // Open File Dialog

		#region Save As File Dialog

		/// <summary>
		/// Verifies that the initial directory exists; if not, the initial directory is set 
		/// to the last directory chosen in any CommonFileDialog of the application, or to the 
		/// application's base data path if none has been chosen yet.
		/// </summary>
		/// <param name="fileDialog"></param>
		private void CheckInitialDirectory(FileDialog fileDialog)
		{
			if (!Directory.Exists(fileDialog.InitialDirectory))
			{
				fileDialog.InitialDirectory = s_InitialDirectory;
			}
		}

		public bool ShowSaveAsDialog(Window owner)
		{
			bool? result = false;

			SaveFileDialog saveFileDialog = m_FileDialog as SaveFileDialog;
			if (saveFileDialog == null)
			{
				throw new InvalidOperationException("Specify FileDialogAction.Save during initialization");
			}

			string currentPath = Directory.GetCurrentDirectory();

			SetFileFilters();

			saveFileDialog.CheckPathExists   = true;
			saveFileDialog.OverwritePrompt   = true;

			CheckInitialDirectory(saveFileDialog);
			try
			{
				result = saveFileDialog.ShowDialog(owner);
			}
			finally
			{
				Directory.SetCurrentDirectory(currentPath);
			}

			if (result.HasValue && result.Value)
			{
				s_InitialDirectory = Path.GetDirectoryName((saveFileDialog).FileName);
			}

			return result.HasValue && result.Value;
		}

		#endregion // Save As File Dialog

		#endregion // Public Methods

		#region Private Helpers

		/// <summary>
		/// Joins filters as alternating display and pattern fields separated by '|': filters
		/// ("Text", "*.txt") and ("All", "*.*") give "Text|*.txt|All|*.*"; an empty list gives an
		/// empty filter.
		/// </summary>
		private void SetFileFilters()
		{
			StringBuilder filterBuilder = new StringBuilder();
			int           count         = 0;
			foreach (FileFilter fileFilter in m_Filters)
			{
				if (count != 0)
				{
					filterBuilder.Append("|");
				}

				filterBuilder.AppendFormat("{0}|{1}", fileFilter.Display, fileFilter.Extension);
				++count;
			}

			m_FileDialog.Filter = filterBuilder.ToString();
		}

		#endregion // Private Helpers
	}
}
