/*
 * Drives a tab that generates DDS source from a screen. It merges validation from a properties
 * view model and a mappings view model, and it raises ScreenHasChanged when either one changes.
 * When the command runs, the user is first asked to save any unsaved details. A DdsGenerator is
 * then built from the current settings and run asynchronously. Its XML report is parsed into
 * Result rows, and the generated DDS and program source are fetched afterwards. IsGenerating
 * blocks a second run until the current one finishes, whether it succeeds or fails.
 */
using ixrinia.ApplicationContext;
using ixrinia.Communications;
using ixrinia.Designer;
using ixrinia.OpenAccess;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.Utilities.UI.MVVM.Async;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;

namespace ixrinia.IDE
{
	public class GenerateDDSViewModel : TabViewModel, IDataValidator
	{
		private readonly IDetailsViewModel m_DetailsViewModel;
		private Screen m_Screen;
		private ICommonUserConfiguration m_CommonUserConfiguration;
		private bool m_IsGenerating;
		private bool m_ShowSourceExplorer;
		private bool m_ShowObjectExplorer;
		private int m_ActiveTabIndex;
		/// <summary>
		/// Created on first access through Errors and rebuilt from scratch on each Validate call.
		/// </summary>
		private IDictionary<string, string> m_Errors;
		/// <summary>
		/// Each run replaces these wrappers, so the view binds to the latest task's completion
		/// state.
		/// </summary>
		private NotifyTaskCompletion<IList<Result>> m_Results;
		private NotifyTaskCompletion<string> m_GeneratedDDS;
		private NotifyTaskCompletion<string> m_GeneratedCode;
		public DelegateCommand GenerateCommand { get; }

		public enum ResultType
		{
			None,
			Successful,
			Information,
			Warning,
			Error,
			FatalError,
			ActionRequired
		}

		/// <summary>
		/// One row of the results list: its severity, the stage or source location it refers to,
		/// and its message text.
		/// </summary>
		public class Result
		{
			public Result(ResultType type, string stage, string message)
			{
				Type = type;
				Stage = stage;
				Message = message;
			}

			public ResultType Type { get; set; }
			public string Stage { get; set; }
			public string Message { get; set; }

			public ImageSource Image
			{
				get
				{
					// Each case names a resource key with lookDefaultImage as the fallback;
					// ResultType.None falls through to null, so those rows show no image.
					switch (Type)
					{
						case ResultType.Successful:
							return ResourceHelper.LoadImage("lookTickImage", "lookDefaultImage");
						case ResultType.Information:
							return ResourceHelper.LoadImage("lookInformationImage", "lookDefaultImage");
						case ResultType.Warning:
							return ResourceHelper.LoadImage("lookWarningImage", "lookDefaultImage");
						case ResultType.Error:
							return ResourceHelper.LoadImage("lookErrorImage", "lookDefaultImage");
						case ResultType.FatalError:
							return ResourceHelper.LoadImage("lookFatalErrorImage", "lookDefaultImage");
						case ResultType.ActionRequired:
							return ResourceHelper.LoadImage("lookFlagImage", "lookDefaultImage");
					}

					return null;
				}
			}
		}

		/// <summary>
		/// The screen argument must not be null, because its OA member is read here to build the
		/// mappings view model.
		/// </summary>
		public GenerateDDSViewModel(IDetailsViewModel detailsViewModel, Screen screen, PropertyGridViewModel propertyGrid = null, ICommonUserConfiguration commonUserCredentials = null)
		{
			m_DetailsViewModel = detailsViewModel;
			m_Screen = screen;
			m_CommonUserConfiguration = commonUserCredentials;
			DDSProperties = new GenerateDDSPropertiesViewModel(this);
			DDSProperties.PropertyChanged += OnPropertiesPropertyChanged;
			DDSMappings = new DDSMappingsViewModel(screen.OA, propertyGrid);
			DDSMappings.Mappings.CollectionChanged += OnMappingsCollectionChanged;
			DDSMappings.PropertyChanged += OnMappingsPropertyChanged;
			GenerateCommand = new DelegateCommand(p => GenerateDDS(), p => CanGenerateDDS);
			CreateSourceFile = true;
		}

		public event EventHandler ScreenHasChanged;

		public override string Header => UIStrings.GenerateTab;
		public override string ImagePath => "{lookBuildImage}";

		public DDSMappingsViewModel DDSMappings { get; }
		public GenerateDDSPropertiesViewModel DDSProperties { get; }
		public Screen Screen { get { return m_Screen; } set { SetProperty(ref m_Screen, value); } }
		/// <summary>
		/// Both CanGenerateDDS and ThrobberVisibility derive from this flag, so their change
		/// notifications are raised along with it.
		/// </summary>
		public bool IsGenerating { get { return m_IsGenerating; } set { SetProperty(ref m_IsGenerating, value, "IsGenerating", "CanGenerateDDS", "ThrobberVisibility"); } }
		public bool CreateSourceFile { get; set; }
		public bool ShowSourceExplorer { get { return m_ShowSourceExplorer; } set { SetProperty(ref m_ShowSourceExplorer, value); } }
		public bool ShowObjectExplorer { get { return m_ShowObjectExplorer; } set { SetProperty(ref m_ShowObjectExplorer, value); } }
		public int ActiveTabIndex { get { return m_ActiveTabIndex; } set { SetProperty(ref m_ActiveTabIndex, value); } }
		public NotifyTaskCompletion<IList<Result>> Results { get { return m_Results; } private set { SetProperty(ref m_Results, value); } }
		public NotifyTaskCompletion<string> GeneratedDDS { get { return m_GeneratedDDS; } private set { SetProperty(ref m_GeneratedDDS, value); } }
		public NotifyTaskCompletion<string> GeneratedCode { get { return m_GeneratedCode; } private set { SetProperty(ref m_GeneratedCode, value); } }
		/// <summary>
		/// Any language value other than exactly "COBOL", including null, gets the RPG title.
		/// </summary>
		public string GeneratedCodeTabTitle => DDSProperties.ProgrammingLanguage == "COBOL" ? UIStrings.GeneratedCOBOL : UIStrings.GeneratedRPG;
		public Visibility ThrobberVisibility => m_IsGenerating ? Visibility.Visible : Visibility.Collapsed;
		/// <summary>
		/// Reading this property calls Validate, which clears and refills Errors and raises
		/// ValidationOccurred as a side effect.
		/// </summary>
		public bool CanGenerateDDS { get { return !IsGenerating && Validate(); } }

		public void GenerateDDS()
		{
			if (m_DetailsViewModel.ChangeState == EnumChanged.HasChanged)
			{
				var viewModel = new SaveDialogViewModel(EnabledButtons.Save);
				// Only an explicit false result from the save dialog stops the run.
				if (m_DetailsViewModel.DetailsPane.ShowSaveDialog(m_DetailsViewModel, viewModel) == false)
				{
					return;
				}
			}
			IsGenerating = true;
			// Replacing these with completed empty tasks clears the previous run's output from the
			// view before the new run starts.
			Results = new NotifyTaskCompletion<IList<Result>>(Task.FromResult<IList<Result>>(null));
			GeneratedDDS = new NotifyTaskCompletion<string>(Task.FromResult(string.Empty));
			GeneratedCode = new NotifyTaskCompletion<string>(Task.FromResult(string.Empty));
			// Select is lazy, so this sequence reads each mapping's Model whenever it is
			// enumerated, not at this point.
			var fieldMappings = DDSMappings.Mappings.Select(m => m.Model);
			var ddsGenerator = new DdsGenerator(m_Screen, m_Screen.ScreenID.Name, DDSProperties.SourceLibrary, DDSProperties.SourceFile, DDSProperties.ObjectLibrary, DDSProperties.ObjectFile, DDSProperties.RecordFormat, DDSProperties.ProgrammingLanguage, fieldMappings);
			// GenerateDDSAsync runs synchronously up to its first await, and its eventual list or
			// exception becomes the state of Results.
			Results = new NotifyTaskCompletion<IList<Result>>(GenerateDDSAsync(DDSProperties.Connection, ddsGenerator));
		}
		public async Task<IList<Result>> GenerateDDSAsync(Connection connection, DdsGenerator ddsGenerator)
		{
			try
			{
				// The generator returns an XML report, and ParseResults turns it into rows.
				string results = await ddsGenerator.GenerateAsync(connection, CancellationToken.None, m_CommonUserConfiguration);
				// Both source fetches start without being awaited, so each tab fills in
				// independently. The code member comes from the file named QRPGOASRC in the same
				// source library, under the object file name.
				GeneratedDDS = new NotifyTaskCompletion<string>(ddsGenerator.GetSourceAsync(connection, ddsGenerator.SourceLibrary, ddsGenerator.SourceFile, ddsGenerator.ObjectFile, CancellationToken.None, m_CommonUserConfiguration));
				GeneratedCode = new NotifyTaskCompletion<string>(ddsGenerator.GetSourceAsync(connection, ddsGenerator.SourceLibrary, "QRPGOASRC", ddsGenerator.ObjectFile, CancellationToken.None, m_CommonUserConfiguration));
				// This line is skipped when GenerateAsync throws, so RequiresAttention is cleared
				// only after a successful generation.
				RequiresAttention = false;
				return ParseResults(results);
			}
			finally
			{
				// IsGenerating is cleared also when GenerateAsync throws, so a failed run can be retried.
				IsGenerating = false;
				// IsGenerating has just changed, so the command re-queries CanGenerateDDS.
				GenerateCommand.RaiseCanExecuteChanged();
			}
		}

		/// <summary>
		/// The root must be &lt;message&gt; or &lt;Results&gt;. Each direct child adds one row
		/// named after the child. If a child has nested elements, each nested element adds a
		/// further row. Text that is not XML becomes a single Error row holding the raw text.
		/// </summary>
		private IList<Result> ParseResults(string xml)
		{
			var results = new List<Result>();

			using (var stringReader = new System.IO.StringReader(xml))
			{
				XDocument xmlDocument;
				try
				{
					var xmlReader = XmlReader.Create(stringReader);
					xmlDocument = XDocument.Load(xmlReader);
					xmlReader.Close();
				}
				catch
				{
					results.Add(new Result(ResultType.Error, "Generate", xml));
					return results;
				}

				var xmlResults = xmlDocument.Element("message") ?? xmlDocument.Element("Results");
				if (xmlResults == null)
				{
					results.Add(new Result(ResultType.Error, "Generate", "Unexpected XML results"));
					return results;
				}
				// A root with only text is reported as one error, and the loop below then finds no
				// children.
				if (!xmlResults.HasElements)
				{
					string value = xmlResults.Value.Trim();
					if (!string.IsNullOrEmpty(value))
					{
						results.Add(new Result(ResultType.Error, "Generate", value));
					}
				}

				foreach (var rootElement in xmlResults.Descendants())
				{
					// Descendants walks every level, so this check keeps only the root's direct
					// children.
					if (rootElement.Parent != xmlResults)
					{
						continue;
					}

					ResultType type = ResultType.Successful;
					string stage = string.Empty;
					string message = string.Empty;

					stage = rootElement.Name.LocalName;
					if (!rootElement.HasElements)
					{
						message = rootElement.Value;
					}

					XAttribute errorAttribute = rootElement.Attribute("error");
					// The check compares the string to "0", so a value such as "00" still counts
					// as an error. A non-numeric value makes int.Parse throw, which faults the
					// Results task. For example, error="12" with no text gives the message "Failed
					// (error 12)".
					if (errorAttribute != null && errorAttribute.Value != "0")
					{
						type = ResultType.Error;
						if (string.IsNullOrEmpty(message) == true)
						{
							message = "Failed";
						}
						message += " (error " + int.Parse(errorAttribute.Value) + ")";
					}

					results.Add(new Result(type, stage, message));

					if (rootElement.HasElements)
					{
						string prependMessage = string.Empty;
						// The Source-member value is carried forward to every later Error element
						// in document order until another Source-member replaces it.
						foreach (var childElement in rootElement.Descendants())
						{
							string localName = childElement.Name.LocalName;
							switch (localName)
							{
								// A value such as "A/B(C)" becomes "C)" after the Substring call
								// and then "C" after Trim. When there is no '(' or it is the first
								// character, only trailing ')' characters are removed.
								case "Source-member":
									prependMessage = childElement.Value;
									int start = prependMessage.IndexOf('(');
									if (start > 0)
									{
										prependMessage = prependMessage.Substring(start + 1);
									}
									prependMessage = prependMessage.Trim(new char[] { ')' });
									break;
								case "Error":
									string lineNumber = string.Empty;
									if (childElement.Attribute("line") != null)
									{
										XAttribute attr = childElement.Attribute("line");
										lineNumber = attr?.Value;
									}
									// With a member name of "C" and line="12", the stage becomes
									// "C(12)". Without a line attribute, the stage is just "C".
									if (string.IsNullOrEmpty(lineNumber) == false)
									{
										stage = prependMessage + "(" + lineNumber + ")";
									}
									else
									{
										stage = prependMessage;
									}
									message = childElement.Value;

									string msgId = string.Empty;
									if (childElement.Attribute("msgid") != null)
									{
										msgId = childElement.Attribute("msgid")?.Value;
									}

									if (string.IsNullOrEmpty(msgId) == false)
									{
										message = msgId + ": " + childElement.Value;
									}

									// Error stays the type when severity is missing, is not
									// numeric, or has a value not listed below, such as 20 or 30.
									type = ResultType.Error;
									XAttribute attributeSeverity = childElement.Attribute("severity");
									int severityId = 0;
									if (attributeSeverity != null && int.TryParse(attributeSeverity.Value, out severityId))
									{
										switch (severityId)
										{
											case 0:
												type = ResultType.Information;
												break;
											case 10:
												type = ResultType.Warning;
												break;
											case 40:
											case 50:
												type = ResultType.FatalError;
												break;
											case 99:
												type = ResultType.ActionRequired;
												break;
										}
									}
									results.Add(new Result(type, stage, message));
									break;
								// Any other nested element becomes a None row, shown without an
								// image, and its stage is the element's name.
								default:
									type = ResultType.None;
									stage = childElement.Name.LocalName;
									message = childElement.Value;
									results.Add(new Result(type, stage, message));
									break;
							}
						}
					}
				}
			}


			// Callers receive a read-only wrapper that cannot be used to change the list.
			return results.AsReadOnly();
		}

		/// <summary>
		/// A ProgrammingLanguage change only retitles the code tab. Changes to the Libraries,
		/// SourceFiles and ObjectFiles lists are ignored. Every other property change counts as a
		/// screen change.
		/// </summary>
		private void OnPropertiesPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "ProgrammingLanguage")
			{
				OnPropertyChanged("GeneratedCodeTabTitle");
			}
			else if (e.PropertyName == "Libraries" || e.PropertyName == "SourceFiles" || e.PropertyName == "ObjectFiles")
			{
			}
			else
			{
				OnScreenChanged();
			}
		}
		private void OnMappingsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
		{
			switch (notifyCollectionChangedEventArgs.Action)
			{
				// A Reset of the mappings collection is not treated as a screen change. Adds,
				// removes, replaces and moves are.
				case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
					break;
				default:
					OnScreenChanged();
					break;
			}
		}

		private void OnMappingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Changing the selected mapping is treated as navigation, not as an edit.
			if (e.PropertyName != "SelectedMapping")
			{
				OnScreenChanged();
			}
		}

		private void OnScreenChanged()
		{
			ScreenHasChanged?.Invoke(this, new EventArgs());
			Validate();
		}

		#region IDataValidator
		public event EventHandler<ValidationArgs> ValidationOccurred;
		public IDictionary<string, string> Errors => m_Errors ?? (m_Errors = new Dictionary<string, string>());
		public bool Validate()
		{
			// Validity depends only on whether the count is zero, so notifying CanGenerateDDS only
			// when the count changes still catches every switch. For example, a change from 2
			// errors to 0 notifies, while a change from 2 to a different 2 does not.
			int original = Errors.Count;
			Errors.Clear();
			// The return value is not used here, because the errors are read from
			// DDSProperties.Errors instead.
			DDSProperties.Validate();
			foreach (KeyValuePair<string, string> item in DDSProperties.Errors)
			{
				// Keys from DDSProperties overwrite matching keys already present, and all mapping
				// failures are collapsed into the single DDSMappings entry below.
				Errors[item.Key] = item.Value;
			}
			if (DDSMappings.Validate() == false)
			{
				Errors["DDSMappings"] = "Some DDS mappings failed validation.";
			}
			ValidationOccurred?.Invoke(this, new ValidationArgs(Errors));
			if (original != Errors.Count)
			{
				OnPropertyChanged("CanGenerateDDS");
			}
			return Errors.Count == 0;
		}
		#endregion IDataValidator
	}
}
