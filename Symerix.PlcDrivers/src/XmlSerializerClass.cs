using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Symerix.PlcDrivers
{
  /// <summary>
  /// One entry of the settings file: AttributeString1 is the setting ID (e.g. SerialBGMS2) and
  /// AttributeString2 the driver name (e.g. MegaSquirt2).
  /// </summary>
  internal class XmlListData
  {
    public string AttributeString1;
    public string AttributeString2;
  }

  /// <summary>
  /// The driver settings file (DriverSettings.xml). Below the root element there is one entry
  /// element per setting, keyed by two attributes, the setting ID and the driver name, and holding
  /// the XmlSerializer form of the setting object:
  /// <root><Driver Settings="SerialBGMS2" PlcDriver="MegaSquirt2"><MegaSquirt2>...</MegaSquirt2></Driver></root>
  /// </summary>
  internal class XmlSerializerClass
  {
    private string m_RootId;
    private string m_EntryId;
    private string m_Attribute1Id;
    private string m_Attribute2Id;

    public XmlSerializerClass(string aRootId, string aEntryId, string aAttribute1Id, string aAttribute2Id)
    {
      m_RootId = aRootId;
      m_EntryId = aEntryId;
      m_Attribute1Id = aAttribute1Id;
      m_Attribute2Id = aAttribute2Id;
    }

    /// <summary>
    /// Fills aSettings from the entry aId/aDriver. The object is left untouched and false returned
    /// when the file or the entry is missing or cannot be read.
    /// </summary>
    public bool ReadSettings(string aFilename, string aId, string aDriver, ref object aSettings)
    {
      XmlDocument doc = LoadDocument(aFilename);
      XmlElement entry = (doc == null) ? null : FindEntry(doc, aId, aDriver);
      XmlNode value = (entry == null) ? null : entry.SelectSingleNode("*");
      if (value == null)
      {
        return false;
      }

      try
      {
        XmlSerializer serializer = new XmlSerializer(aSettings.GetType());
        aSettings = serializer.Deserialize(new XmlNodeReader(value));
      }
      catch (InvalidOperationException)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Inserts or replaces the entry aId/aDriver, creating the file when it does not exist.
    /// </summary>
    public void WriteSettings(string aFilename, string aId, string aDriver, ref object aSettings)
    {
      XmlDocument doc = LoadDocument(aFilename);
      if (doc == null)
      {
        doc = new XmlDocument();
        doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
        doc.AppendChild(doc.CreateElement(m_RootId));
      }

      XmlElement entry = doc.CreateElement(m_EntryId);
      entry.SetAttribute(m_Attribute1Id, aId);
      entry.SetAttribute(m_Attribute2Id, aDriver);

      XmlDocument value = new XmlDocument();
      XmlSerializerNamespaces noNamespaces = new XmlSerializerNamespaces();
      noNamespaces.Add(string.Empty, string.Empty);
      StringWriter text = new StringWriter();
      new XmlSerializer(aSettings.GetType()).Serialize(text, aSettings, noNamespaces);
      value.LoadXml(text.ToString());
      entry.AppendChild(doc.ImportNode(value.DocumentElement, true));

      XmlElement old = FindEntry(doc, aId, aDriver);
      if (old != null)
      {
        old.ParentNode.ReplaceChild(entry, old);
      }
      else
      {
        doc.DocumentElement.AppendChild(entry);
      }
      doc.Save(aFilename);
    }

    /// <summary>
    /// Removes the entry aId/aDriver. A missing file or entry leaves everything as it is.
    /// </summary>
    public void DeleteSetting(string aFilename, string aId, string aDriver)
    {
      XmlDocument doc = LoadDocument(aFilename);
      XmlElement entry = (doc == null) ? null : FindEntry(doc, aId, aDriver);
      if (entry != null)
      {
        entry.ParentNode.RemoveChild(entry);
        doc.Save(aFilename);
      }
    }

    /// <summary>
    /// The two attributes of every entry, in file order. A missing file gives an empty list.
    /// </summary>
    public List<XmlListData> GetNameOfAllUserSettings(string aFilename)
    {
      List<XmlListData> result = new List<XmlListData>();
      XmlDocument doc = LoadDocument(aFilename);
      if (doc != null)
      {
        foreach (XmlElement entry in doc.DocumentElement.SelectNodes(m_EntryId))
        {
          XmlListData item = new XmlListData();
          item.AttributeString1 = entry.GetAttribute(m_Attribute1Id);
          item.AttributeString2 = entry.GetAttribute(m_Attribute2Id);
          result.Add(item);
        }
      }
      return result;
    }

    /// <summary>
    /// The settings file, or null when it is missing or holds no root element of this store.
    /// </summary>
    private XmlDocument LoadDocument(string aFilename)
    {
      if (String.IsNullOrEmpty(aFilename) || !File.Exists(aFilename))
      {
        return null;
      }

      XmlDocument doc = new XmlDocument();
      try
      {
        doc.Load(aFilename);
      }
      catch (XmlException)
      {
        return null;
      }
      if (doc.DocumentElement == null || doc.DocumentElement.Name != m_RootId)
      {
        return null;
      }
      return doc;
    }

    private XmlElement FindEntry(XmlDocument aDoc, string aId, string aDriver)
    {
      foreach (XmlElement entry in aDoc.DocumentElement.SelectNodes(m_EntryId))
      {
        if (entry.GetAttribute(m_Attribute1Id) == aId && entry.GetAttribute(m_Attribute2Id) == aDriver)
        {
          return entry;
        }
      }
      return null;
    }
  }
}
