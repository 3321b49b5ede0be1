/*
 * Supplies the option lists shown by the connection and printer dialogs. Each list fills itself in
 * its constructor, in display order. The enum-based lists pair a value with a label through
 * EnumDescription, whose ToString returns the label, so a list control shows the label directly.
 */
using System;
using System.Collections.Generic;

using ixrinia.Communications;
using ixrinia.Resources;

namespace ixrinia.RuntimeClient
{
	/// <summary>
	/// Key is typed as the Enum base class, so one class serves the connection, form-feed,
	/// paper-source and envelope lists.
	/// </summary>
	public class EnumDescription
	{
		public EnumDescription(Enum key, string desc)
		{
			Key = key;
			Description = desc;
		}

		public Enum Key { get; }
		public string Description { get; }

		public override string ToString()
		{
			return Description;
		}
	}

	/// <summary>
	/// Labels come from the UIStrings resources, whereas the printer lists below use literal
	/// English text.
	/// </summary>
	public class ConnectionDeviceDescriptions : List<EnumDescription>
	{
		public ConnectionDeviceDescriptions()
		{
			Add(new EnumDescription(ConnectionDevices.Start5250DisplaySession, UIStrings.Start5250DisplaySession));
			Add(new EnumDescription(ConnectionDevices.Start5250PrinterSession, UIStrings.Start5250PrinterSession));
			Add(new EnumDescription(ConnectionDevices.StartFileTransferSession, UIStrings.StartFileTransferSession));
			Add(new EnumDescription(ConnectionDevices.Start3270DisplaySession, UIStrings.Start3270DisplaySession));
		}
	}

	/// <summary>
	/// Auto always comes first, followed by each entry of PrinterDefinitions.ManufacturerMakeModels
	/// in its enumeration order.
	/// </summary>
	public class PrinterModels : List<string>
	{
		public const string Auto = "Auto";

		public PrinterModels()
		{
			Add(Auto);
			foreach (var pd in PrinterDefinitions.ManufacturerMakeModels)
			{
				Add(pd);
			}
		}
	}

	public class FormFeedDescriptions : List<EnumDescription>
	{
		public FormFeedDescriptions()
		{
			Add(new EnumDescription(PrinterFormFeeds.Continuous, "Continuous"));
			Add(new EnumDescription(PrinterFormFeeds.FormFeedUncut, "Uncut"));
			Add(new EnumDescription(PrinterFormFeeds.FormFeedAutocut, "Autocut"));
		}
	}

	public class PaperSourceDescriptions : List<EnumDescription>
	{
		public PaperSourceDescriptions()
		{
			// Display order follows the Add calls, with Default first and None last.
			Add(new EnumDescription(PrinterPaperSources.Default, "Default"));
			Add(new EnumDescription(PrinterPaperSources.A3, "A3"));
			Add(new EnumDescription(PrinterPaperSources.A4, "A4"));
			Add(new EnumDescription(PrinterPaperSources.A5, "A5"));
			Add(new EnumDescription(PrinterPaperSources.B4, "B4"));
			Add(new EnumDescription(PrinterPaperSources.B5, "B5"));
			Add(new EnumDescription(PrinterPaperSources.Executive, "Executive"));
			Add(new EnumDescription(PrinterPaperSources.Ledger, "Ledger"));
			Add(new EnumDescription(PrinterPaperSources.Letter, "Letter"));
			Add(new EnumDescription(PrinterPaperSources.Legal, "Legal"));
			Add(new EnumDescription(PrinterPaperSources.Continuous80Column, "Continuous (80 Column)"));
			Add(new EnumDescription(PrinterPaperSources.Continuous132Column, "Continuous (132 Column)"));
			Add(new EnumDescription(PrinterPaperSources.None, "None"));
		}
	}

	public class EnvelopeDescriptions : List<EnumDescription>
	{
		public EnvelopeDescriptions()
		{
			// As with paper sources, Default is listed first and None last.
			Add(new EnumDescription(PrinterEnvelopes.Default, "Default"));
			Add(new EnumDescription(PrinterEnvelopes.B5, "B5"));
			Add(new EnumDescription(PrinterEnvelopes.C5, "C5"));
			Add(new EnumDescription(PrinterEnvelopes.DL, "DL"));
			Add(new EnumDescription(PrinterEnvelopes.Monarch, "Monarch"));
			Add(new EnumDescription(PrinterEnvelopes.Number9, "Number 9"));
			Add(new EnumDescription(PrinterEnvelopes.Number10, "Number 10"));
			Add(new EnumDescription(PrinterEnvelopes.None, "None"));
		}
	}
}
