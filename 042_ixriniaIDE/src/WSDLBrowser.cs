/*
 * Turns a WSDL document fetched from a URL into a tree that a WPF TreeView can show. Go downloads
 * and parses the description and builds a tree of plain TVItem nodes: the first service, every
 * port type, each operation with its input and output messages, and the message parts with their
 * schema types expanded from the inline schemas. That tree is cached in m_TreeContents, so
 * switching between simple and advanced view only rebuilds the bound TreeViewItem collection.
 * Address validation through IDataErrorInfo drives IsGoButtonEnabled, and CopyToClipboard writes a
 * tab-separated line for an operation node.
 */
using System;
using System.Windows.Controls;
using System.Collections;
using System.Collections.ObjectModel;
using System.Net;
using System.IO;
using System.Text;
using System.Web.Services.Description;
using System.Xml;
using System.Xml.Schema;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.IDE
{
  public class WSDLBrowser : INotifyPropertyChanged, System.ComponentModel.IDataErrorInfo
  {

    #region Member Variables
    /// <summary>
    /// The XML Schema namespace; types from it are never expanded into child nodes.
    /// </summary>
    private static string strBuiltIn = "http://www.w3.org/2001/XMLSchema";
    private static string strMessageCaption = "WSDL Browser Error";

    /// <summary>
    /// The TVItem tree from the last successful Go, kept so ToggleAdvancedView can redraw without
    /// fetching again.
    /// </summary>
    private ArrayList m_TreeContents;
    /// <summary>
    /// The qualified names of the types being expanded on the current recursion path of
    /// PopulateType, which stops a type that refers to itself from expanding forever.
    /// </summary>
    private ArrayList m_TypesInProgress = new ArrayList();

    private ObservableCollection<TreeViewItem> _WSDLNodes;
    private ObservableRegistryCollection _URLHistory;
    private bool _IsAdvancedButtonEnabled;
    private bool _IsCopyButtonEnabled;
    private string _address = "";
    #endregion Member Variables

    #region Properties
    public WSDLBrowser()
    {
    }
    
    
    public string Address
    {
      get { return _address; }
      set 
      { 
        // IsGoButtonEnabled is computed from Address, so it is announced together with it.
        _address = value;
        OnPropertyChanged("Address");
        OnPropertyChanged("IsGoButtonEnabled");
      }
    }
    public ObservableCollection<TreeViewItem> WSDLNodes
    {
      get
      {
        // Created on first read, so bindings get an empty collection before any WSDL has loaded.
        if (_WSDLNodes == null)
        {
          _WSDLNodes = new ObservableCollection<TreeViewItem>();
        }

        return _WSDLNodes;
      }
      set
      {
        _WSDLNodes = value;
        OnPropertyChanged("WSDLNodes");
      }
    }
  
    public ObservableRegistryCollection URLHistory
    {
      get
      {
        if (_URLHistory == null)
        {
          // Created on first read with a registry key path and the value name url.
          _URLHistory = new ObservableRegistryCollection(@"Software\ixrinia\newlook\10.6\WSDL Browser\History", "url");
        }

        return _URLHistory;
      }
      set
      {
        _URLHistory = value;
        OnPropertyChanged("URLHistory");
      }
    }
    public bool IsGoButtonEnabled
    {
      get
      {
        // A blank or whitespace-only address gives no validation error, so it has to be rejected
        // here on its own.
        if (Address.Trim().Length == 0)
        {
          return false;
        }

        if (this["Address"] != "")
        {
          return false;
        }
        return true;
      }
    }
    public bool IsAdvancedButtonEnabled
    {
      get { return _IsAdvancedButtonEnabled; }
      set 
      { 
        _IsAdvancedButtonEnabled = value;
        OnPropertyChanged("IsAdvancedButtonEnabled");
      }
    }
    public bool IsCopyButtonEnabled
    {
      get { return _IsCopyButtonEnabled; }
      set
      {
        _IsCopyButtonEnabled = value;
        OnPropertyChanged("IsCopyButtonEnabled");
      }
    }




    #region INotifyPropertyChanged
    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }
    #endregion
    #endregion Properties

    #region IDataErrorInfo Members
    public virtual string Error
    {
      // A null property name makes the indexer run every check, so this returns the error for the
      // whole object.
      get { return this[null]; }
    }

    public virtual string this[string propertyName]
    {
      get
      {
        string strErrorMessage = "";

        // Only Address is validated; any other property name returns an empty string.
        if (string.IsNullOrEmpty(propertyName) || propertyName == "Address")
        {
          string strAddress = Address.Trim();

          if (!string.IsNullOrEmpty(strAddress))
          {
            if ((strAddress.Length < 7) ||
                (!strAddress.StartsWith("http://", StringComparison.Ordinal) && !strAddress.StartsWith("https://", StringComparison.Ordinal)))
            {
              strErrorMessage += "URL must start with 'http://' or 'https://'";
            }


          }
        }
        return strErrorMessage;
      }
    }

    #endregion IDataErrorInfo Members

    public void ToggleAdvancedView(bool bAdvancedView)
    {
      // Does nothing until a Go has succeeded, because there is no cached tree before then.
      if (m_TreeContents != null)
      {
        PopulateTreeView(m_TreeContents, null, bAdvancedView);
      }
    }

    /// <summary>
    /// Called when Go is pressed.
    /// </summary>
    public void Go(bool bAdvancedView)
    {
      try
      {
        // The address goes into the history before the fetch, so it stays there even when the
        // fetch or parse below throws.
        if (!URLHistory.Contains(Address))
        {
          URLHistory.AddItem(Address);
        }
        // If GetWSDLTree throws, this assignment does not happen and the previous tree stays
        // cached for ToggleAdvancedView.
        m_TreeContents = GetWSDLTree(Address);
        PopulateTreeView(m_TreeContents, null, bAdvancedView);
        // The advanced toggle is enabled only once a tree exists to redraw.
        IsAdvancedButtonEnabled = true;

      }
      catch (Exception e)
      {
        // Network, XML and WSDL parse failures all end here as a message box instead of reaching
        // the dialog.
        System.Windows.MessageBox.Show(e.Message, strMessageCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
      }
    }

    public void HandleDocumentationNode(DocumentableItem docItem, TVItem tviNode)
    {
      // The node is added only when the WSDL item has documentation text. It is not marked
      // bFontFold, so the simple view hides it.
      if ((docItem.Documentation != null) && (docItem.Documentation.Length > 0))
      {
        TVItem tviDoc = new TVItem("Documentation: " + docItem.Documentation);
        tviNode.Children.Add(tviDoc);
      }
    }
    /// <summary>
    /// Populate the TVItem array with WSDL contents.
    /// </summary>
    public ArrayList GetWSDLTree(string URL)
    {
      // Clears any entries left behind when an earlier expansion was stopped by an exception.
      m_TypesInProgress.Clear();
      // Create a web request for the specified URL.
      WebRequest myReq = WebRequest.Create(URL);

      Stream ReadStream = myReq.GetResponse().GetResponseStream();

      XmlReaderSettings readerSettings = new XmlReaderSettings();
      // With DTDs prohibited and no resolver, a document that contains a DTD is rejected, and no
      // external resource is loaded while reading.
      readerSettings.DtdProcessing = DtdProcessing.Prohibit;
      readerSettings.XmlResolver = null;

      ServiceDescription sd = ServiceDescription.Read(XmlReader.Create(ReadStream, readerSettings));

      ArrayList TVChildren = new ArrayList(1);

      // Build the root node.
      TVItem tviRoot = new TVItem("Services");
      // bFontFold marks a node as structural. It is drawn bold in advanced view, and it is the
      // only kind of node the simple view keeps.
      tviRoot.bFontFold = true;
      tviRoot.bIsExpanded = true;
      TVChildren.Add(tviRoot);

      // Build the sub node(s).
      TVItem tviServices = new TVItem(sd.Services[0].Name);
      tviServices.bFontFold = true;
      tviServices.bIsExpanded = true;
      tviRoot.Children.Add(tviServices);

      HandleDocumentationNode(sd.Services[0], tviServices);

      TVItem tviPorts = new TVItem("Ports");
      tviPorts.bFontFold = true;
      tviPorts.bIsExpanded = true;
      tviServices.Children.Add(tviPorts);


      // The ports come from all port types of the description, not only from the ports of that
      // first service.
      PopulatePorts(tviPorts, sd.PortTypes);


      // The list always holds exactly one root node, "Services".
      return TVChildren;
    }

    private void PopulatePorts(TVItem tviPorts, PortTypeCollection portTypes)
    {
      // Iterate over each Port.
      for (int i = 0; i < portTypes.Count; i++)
      {
        TVItem tviPort = new TVItem(portTypes[i].Name);
        tviPort.bIsExpanded = true;
        tviPort.bFontFold = true;
        tviPorts.Children.Add(tviPort);

        HandleDocumentationNode(portTypes[i], tviPort);

        // Create the Operations node.
        TVItem tviOperations = new TVItem("Operations");
        tviOperations.bFontFold = true;
        tviOperations.bIsExpanded = true;
        tviPort.Children.Add(tviOperations);

        // Add each Operation to the Port.
        PopulateOperations(tviOperations, portTypes[i].Operations);
      }

    }
    private void PopulateOperations(TVItem tviOperations, OperationCollection operations)
    {

      // Iterate over each Operation.
      for (int j = 0; j < operations.Count; j++)
      {
        TVItem tviOperation = new TVItem(operations[j].Name);
        tviOperation.bFontFold = true;
        tviOperations.Children.Add(tviOperation);

        HandleDocumentationNode(operations[j], tviOperation);

        // The input message is used without a null check, unlike the output message below.
        OperationInput inputMsg = operations[j].Messages.Input;

        TVItem tviInput = new TVItem("Input");
        tviInput.bFontFold = true;
        tviOperation.Children.Add(tviInput);

        TVItem tviMsgName = new TVItem("Message Name: " + inputMsg.Message.Name);
        tviMsgName.bFontFold = true;
        tviInput.Children.Add(tviMsgName);

        HandleDocumentationNode(inputMsg, tviInput);

        // The parts are attached under the "Message Name" node, not directly under Input.
        PopulateMessageInfo(tviMsgName, inputMsg);

        OperationOutput outputMsg = operations[j].Messages.Output;

        // A one-way operation has no output message.
        if (outputMsg != null)
        {
          TVItem tviOutput = new TVItem("Output");
          tviOutput.bFontFold = true;
          tviOperation.Children.Add(tviOutput);

          TVItem tviMsgNameOut = new TVItem("Message Name: " + outputMsg.Message.Name);
          tviMsgNameOut.bFontFold = true;
          tviOutput.Children.Add(tviMsgNameOut);

          HandleDocumentationNode(outputMsg, tviOutput);

          PopulateMessageInfo(tviMsgNameOut, outputMsg);
        }


        // Parameter-order nodes are not bFontFold, so they appear only in advanced view.
        if (operations[j].ParameterOrder != null)
        {
          for (int k = 0; k < operations[j].ParameterOrder.Length; k++)
          {
            TVItem tviParam = new TVItem("Parameter Order: " + operations[j].ParameterOrder[k]);
            tviOperation.Children.Add(tviParam);

          }
        }
      }
    }

    /// <summary>
    /// Finds the message by comparing names only, without the namespace, among every message in the
    /// description, and adds one node per part. When a part has a type and an element, the type
    /// wins.
    /// </summary>
    private void PopulateMessageInfo(TVItem tviMsgName, OperationMessage msg)
    {

      // Get the Service Description.
      ServiceDescription sDesc = msg.Operation.PortType.ServiceDescription;

      // Iterate over the Messages.
      for (int messageIndex = 0; messageIndex < sDesc.Messages.Count; messageIndex++)
      {
        // Only look for matches.
        if (msg.Message.Name == sDesc.Messages[messageIndex].Name)
        {
          // Iterate over each MessagePart.
          for (int Message = 0; Message < sDesc.Messages[messageIndex].Parts.Count; Message++)
          {
            // Message Part Name (Node).
            TVItem tviMsgPart = new TVItem(sDesc.Messages[messageIndex].Parts[Message].Name);
            tviMsgPart.bFontFold = true;
            tviMsgName.Children.Add(tviMsgPart);


            // The type branch shows the namespace and the name as two nodes, while the element
            // branch below shows the whole qualified name in one node.
            if (!sDesc.Messages[messageIndex].Parts[Message].Type.IsEmpty)
            {

              TVItem tviMsgPartType = new TVItem("Type Namespace: " + sDesc.Messages[messageIndex].Parts[Message].Type.Namespace);
              tviMsgPart.Children.Add(tviMsgPartType);


              TVItem tviMsgPartType2 = new TVItem("Type: " + sDesc.Messages[messageIndex].Parts[Message].Type.Name);
              tviMsgPartType2.bFontFold = true;
              tviMsgPart.Children.Add(tviMsgPartType2);

              // Expands the named type into the fields defined in the inline schemas.
              PopulateType(tviMsgPartType2, sDesc.Messages[messageIndex].Parts[Message].Type, sDesc);
            }
            else if (!sDesc.Messages[messageIndex].Parts[Message].Element.IsEmpty)
            {
              TVItem tviMsgPartType = new TVItem("Element: " + sDesc.Messages[messageIndex].Parts[Message].Element);
              tviMsgPartType.bFontFold = true;
              tviMsgPart.Children.Add(tviMsgPartType);

              PopulateType(tviMsgPartType, sDesc.Messages[messageIndex].Parts[Message].Element, sDesc);
            }
          }
        }
      }

    }
    /// <summary>
    /// Returns the complex type for a top-level schema item whose qualified name matches typeName
    /// exactly. A complex type item is returned itself, and an element item gives its anonymous
    /// complex type. Any other item, a mismatch, or an element with a named rather than inline type
    /// gives null.
    /// </summary>
    private XmlSchemaComplexType FindComplexType(XmlSchemaObject item, XmlQualifiedName typeName)
    {
      XmlSchemaComplexType xsct = null;

      if (new XmlSchemaComplexType().GetType().IsInstanceOfType(item))
      {
        xsct = (XmlSchemaComplexType)item;
        if ((xsct.QualifiedName.Name != typeName.Name) ||
            (xsct.QualifiedName.Namespace != typeName.Namespace))
          return null;
      }
      else if (new XmlSchemaElement().GetType().IsInstanceOfType(item))
      {
        XmlSchemaElement xse = (XmlSchemaElement)item;

        if ((xse.QualifiedName.Name != typeName.Name) ||
            (xse.QualifiedName.Namespace != typeName.Namespace))
          return null;

        if ((xse.SchemaType != null) &&
            (new XmlSchemaComplexType().GetType().IsInstanceOfType(xse.SchemaType)))
        {
          xsct = (XmlSchemaComplexType)xse.SchemaType;
        }
      }
      return xsct;
    }

    /// <summary>
    /// Returns the namespace bound to prefix in the declarations of item, the inline schemas or the
    /// description, or the prefix itself when none binds it.
    /// </summary>
    private static string ResolvePrefix(string prefix, XmlSchemaObject item, ServiceDescription sd)
    {
      // The scopes are searched in order: the item's own declarations, then each inline schema,
      // then the description. The first binding found wins, and null scopes are skipped.
      ArrayList scopes = new ArrayList();
      scopes.Add(item.Namespaces);
      for (int i = 0; i < sd.Types.Schemas.Count; i++)
      {
        scopes.Add(sd.Types.Schemas[i].Namespaces);
      }
      scopes.Add(sd.Namespaces);

      foreach (System.Xml.Serialization.XmlSerializerNamespaces scope in scopes)
      {
        if (scope == null)
          continue;
        foreach (XmlQualifiedName xqn in scope.ToArray())
        {
          if (xqn.Name == prefix)
            return xqn.Namespace;
        }
      }
      return prefix;
    }

    /// <summary>
    /// For each attribute of a complex-content restriction, adds a "Restriction" node with the
    /// attribute's name and namespace. It then looks through the attribute's unhandled attributes
    /// for an array-style value and expands its element type.
    /// </summary>
    private void HandleRestriction(XmlSchemaComplexContentRestriction xsccr, TVItem tviMsgPartType, ServiceDescription sd)
    {
      for (int attrIndex = 0; attrIndex < xsccr.Attributes.Count; attrIndex++)
      {
        XmlSchemaAttribute xsa = (XmlSchemaAttribute)xsccr.Attributes[attrIndex];

        TVItem tviInfo = new TVItem("Restriction");
        tviInfo.bFontFold = true;
        tviMsgPartType.Children.Add(tviInfo);

        TVItem typeName = new TVItem("Type: " + xsa.QualifiedName.Name);
        tviInfo.Children.Add(typeName);

        TVItem namespaceName = new TVItem("Namespace: " + xsa.QualifiedName.Namespace);
        tviInfo.Children.Add(namespaceName);

        System.Collections.IEnumerator myEnumerator = xsa.UnhandledAttributes.GetEnumerator();
        while (myEnumerator.MoveNext())
        {
          XmlAttribute xr = (XmlAttribute)myEnumerator.Current;

          string strValue = xr.Value;



          // Crude test to see if we've got a array type...
          if ((strValue.Length > 2) &&
              (strValue.LastIndexOf("[]") == (strValue.Length - 2)))
          {
            // Remove the trailing '[]'.
            string shortName = strValue.Substring(0, strValue.Length - 2);

            // Remove the namespace.
            string typeNameOnly = shortName.Substring(shortName.LastIndexOf(':') + 1);

            // Strip the type off and map the remaining prefix to its namespace.
            string strNamespaceOnly = ResolvePrefix(shortName.Substring(0, shortName.LastIndexOf(':')), xsa, sd);

            // Create the XmlQualifiedName entry.
            XmlQualifiedName xqn = new XmlQualifiedName(typeNameOnly, strNamespaceOnly);

            PopulateType(tviInfo, xqn, sd);

            // Only the first array-style value of each attribute is expanded.
            break;
          }
        }
      }
    }
    private void HandleSchemaAll(TVItem tviMsgPartType, XmlSchemaAll schemaAll, ServiceDescription sd)
    {
      for (int j = 0; j < schemaAll.Items.Count; j++)
      {
        // Items are cast directly to XmlSchemaElement, since XSD allows only elements inside
        // xs:all, whereas the sequence handler below skips other particles.
        XmlSchemaElement element = (XmlSchemaElement)schemaAll.Items[j];
        TVItem tviElement = new TVItem(element.Name);
        tviElement.bFontFold = true;
        tviMsgPartType.Children.Add(tviElement);

        TVItem tviElementNamespace = new TVItem("Type Namespace: " + element.SchemaTypeName.Namespace);
        tviElement.Children.Add(tviElementNamespace);

        TVItem tviElementType = new TVItem("Type: " + element.SchemaTypeName.Name);
        tviElementType.bFontFold = true;
        tviElement.Children.Add(tviElementType);
        // Elements of built-in type show their type name but get no further expansion.
        if (element.SchemaTypeName.Namespace != strBuiltIn)
        {
          PopulateType(tviElementType, element.SchemaTypeName, sd);
        }
      }
    }

    private void HandleSchemaSeq(TVItem tviMsgPartType, XmlSchemaSequence schemaSeq, ServiceDescription sd)
    {
      for (int j = 0; j < schemaSeq.Items.Count; j++)
      {
        // Only element items are shown; other particles are skipped.
        XmlSchemaElement element = schemaSeq.Items[j] as XmlSchemaElement;
        if (element == null)
          continue;
        TVItem tviElement = new TVItem(element.Name);
        tviElement.bFontFold = true;
        tviMsgPartType.Children.Add(tviElement);

        TVItem tviElementNamespace = new TVItem("Type Namespace: " + element.SchemaTypeName.Namespace);
        tviElement.Children.Add(tviElementNamespace);

        TVItem tviElementType = new TVItem("Type: " + element.SchemaTypeName.Name);
        tviElementType.bFontFold = true;
        tviElement.Children.Add(tviElementType);

        if (element.SchemaTypeName.Namespace != strBuiltIn)
        {
          PopulateType(tviElementType, element.SchemaTypeName, sd);
        }
      }
    }

    /// <summary>
    /// Looks through every item of every inline schema for a matching complex type and adds child
    /// nodes for its content. Sequences and xs:all groups recurse element by element, and
    /// complex-content restrictions go through HandleRestriction.
    /// </summary>
    private void PopulateType(TVItem tviMsgPartType, XmlQualifiedName typeName, ServiceDescription sd)
    {
      // Ignore any built in types.
      if (strBuiltIn == typeName.Namespace)
        return;

      // A type already being expanded on this path is not expanded again.
      if (m_TypesInProgress.Contains(typeName))
        return;
      // The entry is removed again at the end, so the same type can still be expanded in a sibling
      // branch; only a cycle along one path is cut.
      m_TypesInProgress.Add(typeName);


      // Iterate over the schemas.
      for (int i = 0; i < sd.Types.Schemas.Count; i++)
      {
        // Iterate over each item.
        for (int j = 0; j < sd.Types.Schemas[i].Items.Count; j++)
        {
          XmlSchemaComplexType xsct = FindComplexType(sd.Types.Schemas[i].Items[j], typeName);
          if (xsct != null)
          {

            XmlSchemaParticle xsp = null;

            // A direct particle is used first; only when it is absent is the complex-content model
            // examined.
            if (xsct.Particle != null)
            {
              xsp = xsct.Particle;
            }

            else if (xsct.ContentModel != null)
            {
              if (new XmlSchemaComplexContentExtension().GetType().IsInstanceOfType(xsct.ContentModel.Content))
              {
                XmlSchemaComplexContentExtension xsccex = (XmlSchemaComplexContentExtension)xsct.ContentModel.Content;
                xsp = xsccex.Particle;
              }
              else if (new XmlSchemaComplexContentRestriction().GetType().IsInstanceOfType(xsct.ContentModel.Content))
              {
                HandleRestriction((XmlSchemaComplexContentRestriction)xsct.ContentModel.Content, tviMsgPartType, sd);
                // A restriction is fully handled by HandleRestriction, so the particle handling
                // below is skipped for this item.
                continue;
              }
            }

            if (xsp != null)
            {
              // Group references and choices add no child nodes.
              if (new XmlSchemaGroupRef().GetType().IsInstanceOfType(xsp))
              {
              }
              else if (new XmlSchemaChoice().GetType().IsInstanceOfType(xsp))
              {
              }
              else if (new XmlSchemaAll().GetType().IsInstanceOfType(xsp))
              {
                XmlSchemaAll schemaAll = (XmlSchemaAll)xsp;
                HandleSchemaAll(tviMsgPartType, schemaAll, sd);
              }
              else if (new XmlSchemaSequence().GetType().IsInstanceOfType(xsp))
              {
                XmlSchemaSequence schemaSeq = (XmlSchemaSequence)xsp;
                HandleSchemaSeq(tviMsgPartType, schemaSeq, sd);
              }
            }
            else
            {
              // Reached when no particle was found, such as for simple content, an extension
              // without a particle, or an empty type.
              TVItem tviInfo = new TVItem("{Empty}");
              tviInfo.bFontFold = true;
              tviMsgPartType.Children.Add(tviInfo);
            }
          }
        }
      }

      // Expansions that return early above never added the name, so they must not remove it.
      m_TypesInProgress.Remove(typeName);
    }


    /// <summary>
    /// Recursively populate the TreeView.
    /// </summary>
    public void PopulateTreeView(ArrayList TreeViewChildren, TreeViewItem TreeViewNode, bool bAdvancedView)
    {
      _WSDLNodes.Clear();
      // Iterate the children.
      for (int i = 0; i < TreeViewChildren.Count; i++)
      {
        TVItem myTVI = (TVItem)TreeViewChildren[i];
        TreeViewItem tvi = new TreeViewItem();
        tvi.Header = myTVI.Text;
        tvi.Tag = myTVI;
        if (bAdvancedView)
        {
          if (myTVI.bFontFold)
          {
            tvi.FontWeight = System.Windows.FontWeights.Bold;
          }
          else
          {
            tvi.FontWeight = System.Windows.FontWeights.Normal;
          }
        }
        else
        {
          // In simple view a node that is not bFontFold is skipped together with its whole
          // subtree, because the recursion below is never reached.
          if (!myTVI.bFontFold)
          {
            continue;
          }
        }
        // Expansion comes from the source node in both views.
        tvi.IsExpanded = myTVI.bIsExpanded;

        // Recursive call to add any nodes beneath this one.
        PopulateTreeView(myTVI.Children, tvi, bAdvancedView);

        // Add this node.
        if (TreeViewNode != null)
        {
          TreeViewNode.Items.Add(tvi);
        }
        else
        {
          _WSDLNodes.Add(tvi);
        }
      }
    }
    /// <summary>
    /// Copies a line only for an item whose parent is an "Operations" node, which is an operation.
    /// Any other item, or one without a TVItem tag or a parent, is ignored.
    /// </summary>
    public void CopyToClipboard(TreeViewItem tvi)
    {
      if (tvi == null)
      {
        return;
      }

      TVItem myTVI = (TVItem)tvi.Tag;
      if (myTVI == null)
      {
        return;
      }

      if (tvi.Parent == null)
      {
        return;
      }

      TreeViewItem parentItem = ((TreeViewItem)tvi.Parent);
      if ("Operations" != parentItem.Header.ToString())
      {
        return;
      }

      // The current Address is used as the URL.
      string url = this.Address;
      string operation = tvi.Header.ToString();

      StringBuilder sb = new StringBuilder("");

      // Indent twice.
      sb.Append("\t");
      sb.Append("\t");


      // WebDescription.
      sb.Append("WebDescription ");

      // URL.
      sb.Append(url);

      // Operation.
      sb.Append("\t" + operation);

      // End.
      sb.Append("\t");

      // Copy to Clipboard.
      System.Windows.Clipboard.SetText(sb.ToString());
    }
  }
}
