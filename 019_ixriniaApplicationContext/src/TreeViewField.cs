/*
 * Models a tree-view control on a screen. Most settings are read and written through the base
 * class's string-keyed indexer, while the node tree lives in a node collection that is built on
 * first use. Reading Nodes creates that collection, fills it from XmlData and then subscribes to
 * its change events. Setting XmlData re-parses the text into the existing collection and reports a
 * Nodes change. Node edits come back as XmlData or Nodes notifications through the subscribed
 * handlers. PersistProperties writes the serialized live tree under the XMLDATA code, and Copy and
 * Clone move a tree by serializing the source's nodes into the target's XmlData.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Xml;
using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.Recognition;
using ixrinia.Utilities;
using ixrinia.Objects;

namespace ixrinia.ApplicationContext
{
	/// <summary>
	/// Attributes that register the class as a Field object of the tree-view control type and name
	/// the designer used for it.
	/// </summary>
	[ObjectClassAttribute(ObjectClass.Field), ControlTypeAttribute(ControlType.TreeView, true), 
	 ControlDesigner("TreeViewControlDesigner"), SupportedProduct(SupportedProduct.NewlookV4)]
	public class TreeViewField : Field, ITreeViewField
	{
		#region Variables

		/// <summary>
		/// Stays null until Nodes is first read. While it is null, LoadNodesFromXml does nothing,
		/// so XmlData assigned before then is parsed only when Nodes builds the collection.
		/// </summary>
		private TreeViewNodeCollection m_NodeCollection;
		/// <summary>
		/// Null means no node was chosen explicitly. The FirstVisibleNode getter then supplies a
		/// fallback without storing it here.
		/// </summary>
		private ITreeViewNode m_FirstVisibleNode;
		/// <summary>
		/// Backing store for both LastClickedNode and the derived LastItemClicked key.
		/// </summary>
		private ITreeViewNode m_LastClickedNode;
		/// <summary>
		/// Created on first read of DroppedFiles rather than in the constructor.
		/// </summary>
		private Collection m_DroppedFiles;

		#endregion

		/// <summary>
		/// Builds a fresh HostField on the screen's host screen, typed as a tree view, and passes
		/// it to the two-argument constructor.
		/// </summary>
		public TreeViewField(Screen screen) : 
			this(screen, new HostField(screen.HostScreen){Type = FieldType.TreeView}) {}

		public TreeViewField(Screen screen, HostField hostField) : base(screen, hostField){}

 		#region [ Properties ]
        
		[PropertyCategory("Behaviour"), Description("Gets or sets a value which allows drag/drop support."), DefaultValue(false),
		 PropertyCode(FieldPropertyCodes.TREEVIEWALLOWDROP), Advanced]
		public bool AllowDrop
		{
			get { return (bool)this["AllowDrop"]; }
			set { this["AllowDrop"] = value; }
		}

		[PropertyCategory("Appearance"), Description("Gets or sets the background color of the control."), DefaultValue(16777215),
		 PropertyCode(FieldPropertyCodes.BACKCOLOR), TypeConverter(typeof(LookColorConverter))]
		public override LookColor BackColor
		{
		    get { return base.BackColor; }
		    set { base.BackColor = value; }
		}

		[PropertyCategory("Appearance"), Description("Gets or sets the control's border style."), DefaultValue(ListViewBorderStyle.Single),
		 PropertyCode(TreeViewPropertyCodes.BORDERSTYLE), TypeConverter(typeof(EnumConverter<ListViewBorderStyle>)), DesignOnly(true), Advanced]
		public ListViewBorderStyle BorderStyle
		{
			get { return (ListViewBorderStyle)this["BorderStyle"]; }
			set { this["BorderStyle"] = value; }
		}

		[PropertyCategory("Font"), Description("Gets or sets the Coded Character Set Identifier (CCSID), which defines the control's code page and character set."),
		 PropertyCode(FieldPropertyCodes.CCSID), PropertyEditor("CCSIDPropertyEditor"), Advanced]
		public override int CCSID
		{
		    get { return base.CCSID; }
		    set { base.CCSID = value; }
		}

		[PropertyCategory ("Behaviour"), Description ("Gets or sets whether a check box is displayed next to each tree node."), DefaultValue (true),
		 PropertyCode(TreeViewPropertyCodes.CHECKBOXES), DesignOnly(true)]
		public bool CheckBoxes
		{
			get{ return (bool)this["CheckBoxes"]; }
			set{ this["CheckBoxes"] = value; }
		}

		[Browsable(false)]
		public override string CssClass
		{
			get { return base.CssClass; }
			set { base.CssClass = value; }
		}

		public override DisplayCategory DisplayCategory => DisplayCategory.EXTENDED;

		[PropertyCode(FieldPropertyCodes.DROPPEDFILES), ReadOnly (true), RuntimeOnly]
		public Collection DroppedFiles
		{
			// A read never returns null. If null is assigned through the setter, the next read
			// replaces it with a new empty collection, and that new collection is stored without a
			// change notification.
			get{ return m_DroppedFiles ?? (m_DroppedFiles = new Collection ()); }

			set{ SetProperty (ref m_DroppedFiles, value, "DroppedFiles"); }
		}

		public ITreeViewNode FirstVisibleNode
		{
			get
			{ 
				// With no explicit choice and at least one node, returns the hidden root's child,
				// which is the first top-level node. Example: after XmlData loads three root nodes
				// and nothing is set, this yields the first of them. An empty tree yields null.
				// Reading Nodes here may build the collection and parse XmlData.
				if (m_FirstVisibleNode == null && Nodes.Count > 0)
					return Nodes.HiddenRoot.ChildNode;
				return m_FirstVisibleNode;
			}

			set
			{ 
				// The reference check skips SetProperty, and so any change notification, when the
				// same node is assigned again.
				if (value != m_FirstVisibleNode)	
					SetProperty (ref m_FirstVisibleNode, value, "FirstVisibleNode");
			}
		}

		[PropertyCategory("Font"), Description("Gets or sets a value which determines if text should be shown in a bold font."), DefaultValue(false),
		 PropertyCode(FieldPropertyCodes.FONTBOLD)]
		public override bool FontBold
		{
		    get { return base.FontBold; }
		    set { base.FontBold = value; }
		}

		[PropertyCategory("Font"), Description("Gets or sets a value which determines if text should be shown with an italic style."), DefaultValue(false),
		 PropertyCode(FieldPropertyCodes.FONTITALIC)]
		public override bool FontItalic
		{
		    get { return base.FontItalic; }
		    set { base.FontItalic = value; }
		}

		[PropertyCategory("Font"), Description("Gets or sets the name of the font family used to display text."), DefaultValue(""),
		 PropertyCode(FieldPropertyCodes.FONTNAME), PropertyEditor("FontNamePropertyEditor")]
		public override string FontName
		{
		    get { return base.FontName; }
		    set { base.FontName = value; }
		}

		[PropertyCategory("Font"), Description("Gets or sets the font point size used to display text."), DefaultValue(11),
		 PropertyCode(FieldPropertyCodes.FONTSIZE), PropertyEditor("FontSizePropertyEditor")]
		public override int FontSize
		{
		    get { return base.FontSize; }
		    set { base.FontSize = value; }
		}

		[PropertyCategory("Font"), Description("Gets or sets a value which determines if text should be shown underlined."), DefaultValue(false),
		 PropertyCode(FieldPropertyCodes.FONTUNDERLINE)]
		public override bool FontUnderline
		{
		    get { return base.FontUnderline; }
		    set { base.FontUnderline = value; }
		}

		[PropertyCategory("Appearance"), Description("Gets or sets the foreground (text) color of the control."), DefaultValue(0),
		 PropertyCode(FieldPropertyCodes.FORECOLOR), TypeConverter(typeof(LookColorConverter))]
		public LookColor ForeColor
		{
			// Reads through the two-argument indexer with ForeColorDefault, as TabStop and
			// ToolTipText do with their own second arguments, instead of the plain one-argument
			// form used by most properties here.
			get{ return (LookColor)this["ForeColor", ForeColorDefault]; }
			set { this["ForeColor"] = value; }
		}

		[PropertyCategory("Behaviour"), Description("Gets or sets wether the selected item remains highlighted when the tree view loses focus."),
		 DefaultValue(false), PropertyCode(TreeViewPropertyCodes.HIDESELECTION), NewlookObsolete(true), Advanced]
		public bool HideSelection
		{
			get { return (bool)this["HideSelection"]; }
			set { this["HideSelection"] = value; }
		}

		[PropertyCategory("Behaviour"), Description("Gets or sets a value which enables mouse hot-tracking on tree view items."), DefaultValue(false),
		 PropertyCode(TreeViewPropertyCodes.HOTTRACKING), DesignOnly(true), Advanced]
		public bool HotTracking
		{
			get { return (bool)this["HotTracking"]; }
			set { this["HotTracking"] = value; }
		}

		[PropertyCategory("Appearance"), Description("Gets or sets the name of the ImageList control which is associated with this control."), DefaultValue(""),
		 PropertyCode(TreeViewPropertyCodes.ICONS), Advanced]
		public string Icons
		{
			get{ return (string)this["Icons"]; }
			set { this["Icons"] = value; }
		}

		[PropertyCategory ("Appearance"), Description ("Gets or sets whether the user can edit label items."), DefaultValue(false),
		 PropertyCode(TreeViewPropertyCodes.LABELEDIT), DesignOnly(true)]
		public bool LabelEdit
		{
			get { return (bool)this["LabelEdit"]; }
			set { this["LabelEdit"] = value; }
		}

		[PropertyCode(TreeViewPropertyCodes.LASTITEMCLICKED), ReadOnly(true), RuntimeOnly, DefaultValue(""),
		 NewlookDeprecated("Use the LastClickedNode property instead.", true)]
		public string LastItemClicked => m_LastClickedNode?.Key ?? string.Empty;

		[PropertyCode(TreeViewPropertyCodes.LASTCLICKEDNODE), ReadOnly(true), RuntimeOnly]
		public ITreeViewNode LastClickedNode
		{
			get{ return m_LastClickedNode; }
			
			set
			{
				// When the node really changes, two notifications fire in order: first
				// LastClickedNode, then LastItemClicked, because the latter has no setter and
				// would otherwise never be reported.
				if (value != m_LastClickedNode)
				{
					SetProperty (ref m_LastClickedNode, value, "LastClickedNode");					
					OnPropertyChanged ("LastItemClicked");	// need to fire the LastItemClicked also (obsolete event)
				}
			}
		}

		[PropertyCategory ("Appearance"), Description ("Gets or sets the style of lines displayed betwen nodes."), DefaultValue(TreeViewLineStyle.None),
		 PropertyCode(TreeViewPropertyCodes.LINESTYLE), TypeConverter(typeof(EnumConverter<TreeViewLineStyle>)),
		 DesignOnly(true), NewlookObsolete(true)]
		public TreeViewLineStyle LineStyle
		{
			get{ return (TreeViewLineStyle)this["LineStyle"]; }
			set { this["LineStyle"] = value; }
		}

		[PropertyCategory("Misc"), Description("Gets the collection of root-level node objects."), DefaultValue((string)null),
		 PropertyCode(TreeViewPropertyCodes.NODES), PropertyEditor("TreeViewNodesPropertyEditor")]
		public ITreeViewNodeCollection Nodes
		{
			get
			{ 
				// The collection is assigned before LoadNodesFromXml runs, because that method
				// returns early while m_NodeCollection is null. The handlers are attached only
				// after loading, so the initial fill does not come back through
				// OnNodeCollectionChanged or OnNodePropertyChanged.
				if (m_NodeCollection == null)
				{		
					m_NodeCollection = new TreeViewNodeCollection();	
					if (!string.IsNullOrEmpty(XmlData))
						LoadNodesFromXml(XmlData);
					
					m_NodeCollection.NodeCollectionChanged += OnNodeCollectionChanged;			
					m_NodeCollection.NodePropertyChanged += OnNodePropertyChanged;
				}

				return m_NodeCollection;
			}
		}

		[PropertyCategory ("Events"), Description ("Gets or sets the name of the macro or script to be run when the AfterLabelEdit event occurs."), DefaultValue(""),
		 PropertyCode(TreeViewPropertyCodes.ONAFTERLABELEDIT), Advanced]
		public string OnAfterLabelEdit
		{
			get { return (string)this["OnAfterLabelEdit"]; }
			set { this["OnAfterLabelEdit"] = value; }
		}

		[PropertyCategory ("Events"), Description ("Gets or sets the name of the macro or script to be run when the BeforeLabelEdit event occurs."), DefaultValue(""),
		 PropertyCode(TreeViewPropertyCodes.ONBEFORELABELEDIT), Advanced]
		public string OnBeforeLabelEdit
		{
			get { return (string)this["OnBeforeLabelEdit"]; }
			set { this["OnBeforeLabelEdit"] = value; }
		}

		[PropertyCategory ("Events"), Description ("Gets or sets the name of the macro or script to be run when the Click event occurs."), DefaultValue(""),
		 PropertyCode(FieldPropertyCodes.ONCLICK)]
		public string OnClick
		{
			get { return (string)this["OnClick"]; }
			set { this["OnClick"] = value; }
		}

		/// <summary>
		/// Specifies the event-handling macro which is triggered when the node collapse.
		/// </summary>
		[PropertyCategory("Events"), Description("Gets or sets the name of the macro or script to be run when the Collapse event occurs."), DefaultValue(""),
		 PropertyCode(TreeViewPropertyCodes.ONCOLLAPSE)]
		public string OnCollapse
		{
			get { return (string)this["OnCollapse"]; }
			set { this["OnCollapse"] = value; }
		}

		[PropertyCategory ("Events"), Description ("Gets or sets the name of the macro or script to be run when the Drop event occurs."), DefaultValue(""),
		 PropertyCode(FieldPropertyCodes.ONDROP), Advanced]
		public string OnDrop
		{
			get { return (string)this["OnDrop"]; }
			set { this["OnDrop"] = value; }
		}

		/// <summary>
		/// Specifies the event-handling macro which is triggered when the node expands.
		/// </summary>
		[PropertyCategory("Events"), Description("Gets or sets the name of the macro or script to be run when the Expand event occurs."), DefaultValue(""),
		 PropertyCode(TreeViewPropertyCodes.ONEXPAND)]
		public string OnExpand
		{
			get { return (string)this["OnExpand"]; }
			set { this["OnExpand"] = value; }
		}

		[PropertyCategory("Events"), Description("Gets or sets the name of the macro or script to be run when the GotFocus event occurs."), DefaultValue(""),
		 PropertyCode(FieldPropertyCodes.ONGOTFOCUS), Advanced(), SupportedProduct(SupportedProduct.NewlookV4)]
		public string OnGotFocus
		{
			get { return (string)this["OnGotFocus"]; }
			set { this["OnGotFocus"] = value; }
		}

		[PropertyCategory("Events"), Description("Gets or sets the name of the macro or script to be run when the LostFocus event occurs."), DefaultValue(""),
		 PropertyCode(FieldPropertyCodes.ONLOSTFOCUS), SupportedProduct(SupportedProduct.NewlookV4), Advanced]
		public string OnLostFocus
		{
			get { return (string)this["OnLostFocus"]; }
			set { this["OnLostFocus"] = value; }
		}

		[PropertyCategory ("Events"), Description ("Gets or sets the name of the macro or script to be run when the NodeCheck event occurs."), DefaultValue(""),
		 PropertyCode(TreeViewPropertyCodes.ONNODECHECK)]
		public string OnNodeCheck
		{
			get { return (string)this["OnNodeCheck"]; }
			set { this["OnNodeCheck"] = value; }
		}

		[PropertyCategory ("Events"), Description ("Gets or sets the name of the macro or script to be run when the NodeClick event occurs."), DefaultValue(""),
		 PropertyCode(TreeViewPropertyCodes.ONNODECLICK)]
		public string OnNodeClick
		{
			get { return (string)this["OnNodeClick"]; }
			set { this["OnNodeClick"] = value; }
		}

		[PropertyCategory ("Events"), Description ("Gets or sets the name of the macro or script to be run when the NodeClick event occurs."), DefaultValue(""),
		 PropertyCode(TreeViewPropertyCodes.ONNODEDOUBLECLICK)]
		public string OnNodeDoubleClick
		{
			get { return (string)this["OnNodeDoubleClick"]; }
			set { this["OnNodeDoubleClick"] = value; }
		}

		[PropertyCategory ("Appearance"), Description ("Gets or sets the name of the ImageList control which provides images used when the CheckBoxes property is turned on."), DefaultValue(""),
		 PropertyCode(TreeViewPropertyCodes.STATEICONS), NewlookObsolete(true)]
		public string StateIcons
		{
			get{ return (string)this["StateIcons"]; }
			set { this["StateIcons"] = value; }
		}

		[PropertyCategory ("Appearance"), Description ("Gets or sets the style of the tree view."), DefaultValue(TreeViewStyle.Standard),
		 PropertyCode(TreeViewPropertyCodes.STYLE), TypeConverter (typeof(EnumConverter<TreeViewStyle>)), DesignOnly (true), NewlookObsolete(true)]
		public TreeViewStyle Style
		{
			get{ return (TreeViewStyle)this["Style"]; }
			set { this["Style"] = value; }
		}

		[PropertyCategory("Behaviour"), Description("Gets or sets a value which determines whether the Tab key can be used to set focus to the control."), DefaultValue(true), 
		 PropertyCode(FieldPropertyCodes.TABSTOP), Advanced]
		public bool TabStop
		{
			get { return (bool)this["TabStop", TabStopDefault]; }
			set { this["TabStop"] = value; }
		}

		[PropertyCategory("Misc"), Description("Gets or sets the control's tool-tip text."), DefaultValue(""),
		 PropertyCode(FieldPropertyCodes.TOOLTIPTEXT)]
		public string ToolTipText
		{
            get { return (string)this["ToolTipText", string.Empty]; }
            set { this["ToolTipText"] = value; }
		}

		[PropertyCategory ("Misc"), Description("Gets the control's type."), DefaultValue(ControlType.TreeView), 
		 PropertyCode(FieldPropertyCodes.TYPE), TypeConverter(typeof(EnumConverter<ControlType>)), Advanced]
		public override ControlType Type => ControlType.TreeView;

		[PropertyCategory ("Misc"), Description ("Gets or sets the name of the variable that stays synchronized with the contents of the control."), DefaultValue(""),
		 PropertyCode(FieldPropertyCodes.VARIABLE), NewlookObsolete(true)]
		public new string Variable
		{
			get { return base.Variable; }
			set { base.Variable = value; }
		}

		[Browsable(false), PropertyCode(TreeViewPropertyCodes.XMLDATA), DefaultValue("")]
		public virtual string XmlData
		{
			get{ return (string)this["XmlData"]; }
			// Stores the text, then parses it into the existing collection and reports Nodes. A
			// null or empty value, or a collection not yet built, skips parsing and leaves the
			// current nodes in place, yet Nodes is still reported.
			set { this["XmlData"] = value; 

				LoadNodesFromXml(XmlData);
				OnPropertyChanged("Nodes"); }
		}
		#endregion

		#region [ Methods ]

		/// <summary>
		/// Ensures that the specified node is visible, and determines the
		/// node which should be shown in the top row of the tree view.
		/// </summary>
		[NewlookMethod]
		public void EnsureVisible(object value)
		{
			// Accepts either a node or a string key. A string is looked up with FindByKey. Any
			// other type, or a key that matches nothing, leaves node null and the call does
			// nothing.
			ITreeViewNode node = value as ITreeViewNode;
			if (value is string text)
				node = Nodes.FindByKey (text);

			if (node != null)
			{
				// Expands ancestors from the nearest parent upward, and walks all the way to the
				// root so that every collapsed ancestor is expanded.
				for (ITreeViewNode parent = node.ParentNode; parent != null; parent = parent.ParentNode)
					if (!parent.Expanded)
						parent.Expanded = true;

				// Set only after the ancestors are expanded. The FirstVisibleNode setter raises a
				// change only when this differs from the current choice.
				FirstVisibleNode = node;
			}
		}

		[NewlookMethod]
		public ITreeViewNode GetFirstVisible()
		{
			// Returns the same value as the property, including the first-top-level-node fallback
			// when nothing was chosen.
			return FirstVisibleNode;
		}

		protected internal override void PersistProperties(bool isCopying)
		{
			// The base properties are written first. XMLDATA is then overwritten with the
			// serialized live tree, so node edits made since XmlData was last assigned are saved
			// too. Reading Nodes here builds the collection if it does not exist yet.
			base.PersistProperties(isCopying);
			SetText(TreeViewPropertyCodes.XMLDATA, SaveNodesToXml());
		}

		[Browsable(false)]
		public override Field Clone()
		{
			// The one-argument constructor gives the clone its own new HostField rather than
			// sharing this field's, and Copy then transfers the settings and the tree.
			TreeViewField result = new TreeViewField (Screen);
			result.Copy (this);
			return result;
		}

        public override void Copy(Field fromField)
        {
            // The source's nodes are serialized and assigned to XmlData before base.Copy runs. The
            // XmlData setter parses them into this field's collection only if that collection
            // already exists, otherwise they are parsed on the first read of Nodes.
            if (fromField is TreeViewField treeViewField)
            {
                XmlData = treeViewField.Nodes.Serialize().OuterXml;
            }
            base.Copy(fromField);
        }
        
		public TriggerResult Click()
		{
			// Runs whatever macro or script name is stored in OnClick through TriggerEvent, then
			// passes that same result to BubbleClickEvent before returning it to the caller.
			var result = TriggerEvent ("OnClick", OnClick, null);			
			BubbleClickEvent(result);
			return result;
		}

		#endregion

		#region [ Event Handling ]

		internal override Size GetDefaultSize()
		{
			// Size used when no other size is given: 120 by 120.
			return new Size(120, 120);
		}

		/// <summary>
		/// Any property change on a node is reported as an XmlData change, because the serialized
		/// tree depends on node properties.
		/// </summary>
		protected virtual void OnNodePropertyChanged(object sender, TreeViewNodePropertyChangedArgs args)
		{
			OnPropertyChanged ("XmlData");
		}

		/// <summary>
		/// Structural changes to the collection, as opposed to edits of node properties, are
		/// reported as a Nodes change.
		/// </summary>
		protected virtual void OnNodeCollectionChanged(object sender, TreeViewNodeCollectionChangedArgs args)
		{
			OnPropertyChanged("Nodes");
		}

		#endregion

		#region [ Private implementation ]

		private void LoadNodesFromXml(string xml)
		{
			// Does nothing for null or empty text, and while the collection has not been built by
			// Nodes.
			if (string.IsNullOrEmpty (xml) || m_NodeCollection == null)
				return;

			XmlDocument document = new XmlDocument ();
			// With no resolver, the XmlDocument does not fetch external resources such as DTDs or
			// entities referenced by the text while loading.
			document.XmlResolver = null;
			document.LoadXml (xml);
			// Parses into the collection that already exists, so subscribers attached in the Nodes
			// getter stay connected. Malformed text makes LoadXml throw before this point is
			// reached.
			m_NodeCollection.Deserialize (document);
		}

		private string SaveNodesToXml()
		{
			// Goes through Nodes rather than the field, so the collection is built, and XmlData
			// parsed, if this is the first access.
			return Nodes.Serialize ().OuterXml;
		}

		#endregion

		/// <summary>
		/// Explicit interface implementation that answers IObjectMetaInfoAccessor.ObjectName with
		/// the base class's ObjectName.
		/// </summary>
		string IObjectMetaInfoAccessor.ObjectName => base.ObjectName;
	}
}
