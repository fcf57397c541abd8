/*
 * Writes the XML record files in the backup path with XmlTextWriter. The Old, New and MSI files
 * are each opened by their Create method, which makes the backup folder if needed, writes the
 * declaration, a comment and an open root element, and keeps the writer in a public field. Callers
 * add entries through that field and finish with the matching Close method, which ends the root
 * and closes the file. The Old and New Close methods first append a count element. The patch info
 * file is written whole in one call with an empty root.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Xml;
namespace Patch_Setup
{
    public class XML
    {
        /// <summary>
        /// Each writer is null until its Create method succeeds, and after Close the field still
        /// refers to the closed writer.
        /// </summary>
        public XmlTextWriter m_objXmlOldWriter;
		public XmlTextWriter m_objXmlNewWriter;
		public XmlTextWriter m_objXmlMsiWriter;
		public XmlTextWriter m_objXmlPatchWriter;

		/// <summary>
		/// Constructor
		/// </summary>
		public XML()
		{
			m_objXmlOldWriter = null;
			m_objXmlNewWriter = null;
			m_objXmlMsiWriter= null;
			m_objXmlPatchWriter = null;
		}
        

        /// <summary>
        /// This function creates XML_Old.xml file in Installation directory (Backup path).
        /// </summary>
        /// <returns>
        /// 1 if succeeds
        /// 0 if fails
        /// </returns>
        public int XML_Old_Create()
		{
			int intRet = 1;
			DirectoryInfo directoryInfo = null;
			try
			{
				Patch_LogFile.Write("");
				Patch_LogFile.Write("\t\tXML -> XML_Old_Create()");
				directoryInfo = new DirectoryInfo(Constants.BACKUP_PATH);
				if(!directoryInfo.Exists)
					directoryInfo.Create();
                // Passing null as the encoding makes XmlTextWriter write UTF-8 and leave the
                // encoding attribute out of the declaration. An existing XML_Old.xml is truncated,
                // so an earlier list is lost.
                m_objXmlOldWriter = new XmlTextWriter(Constants.BACKUP_PATH +"\\" + "XML_Old.xml", null);
				Patch_LogFile.Write("\t\t\tCreated XML file - " + Constants.BACKUP_PATH +"\\" + "XML_Old.xml");
				m_objXmlOldWriter.Formatting = Formatting.Indented;
				// The true argument adds standalone="yes" to the XML declaration.
				m_objXmlOldWriter.WriteStartDocument(true);
				m_objXmlOldWriter.WriteComment("This file represents list of modified files installed in the target system");
				// The root is left open so that entries written later through m_objXmlOldWriter
				// land inside Old_File_Info, which means XML_Old_Close must be called to end the
				// document.
				m_objXmlOldWriter.WriteStartElement("Old_File_Info");
			}
			catch(Exception Ex)
			{
				intRet = Patch_Misc.Error_Handling(Ex, "XML", "XML_Old_Create()");
			}
			return intRet;
		}

        /// <summary>
        /// This function Closes the opened XML_Old.xml file
        /// </summary>
        /// <returns>
        /// 1 if succeeds
        /// 0 if fails
        /// </returns>
        public int XML_Old_Close(int intOldFileCount)
		{
			int intRet = 1;
			Patch_LogFile.Write("");
			Patch_LogFile.Write("\t\tXML -> XML_Old_Close");
			try
			{
				// XML_Old_Create must have run first, or the writer is null and the
				// NullReferenceException goes to Error_Handling. The count becomes the last child
				// before the root ends, so a count of 5 gives Old_File_Count with text 5.
				m_objXmlOldWriter.WriteElementString("Old_File_Count",intOldFileCount.ToString());
				m_objXmlOldWriter.WriteEndElement();
				m_objXmlOldWriter.Flush();
				m_objXmlOldWriter.Close();
				Patch_LogFile.Write("\t\t\tXML file \\XML_Old.xml is closed");
			}
			catch(Exception Ex)
			{
				intRet = Patch_Misc.Error_Handling(Ex, "XML", "XML_Old_Close()");
			}
			return intRet;
		}


        /// <summary>
        /// This function creates XML_New.xml file in Installation directory (Backup path).
        /// </summary>
        /// <returns>
        /// 1 if succeeds
        /// 0 if fails
        /// </returns>
        public int XML_New_Create()
		{
			int intRet = 1;
			DirectoryInfo directoryInfo = null;
			try
			{
				
				Patch_LogFile.Write("");
				Patch_LogFile.Write("\t\tXML -> XML_New_Create()");
				directoryInfo = new DirectoryInfo(Constants.BACKUP_PATH);
				if(!directoryInfo.Exists)
					directoryInfo.Create();

                // Opens XML_New.xml the same way as the Old file, so an existing XML_New.xml is
                // truncated.
                m_objXmlNewWriter = new XmlTextWriter(Constants.BACKUP_PATH + "\\" + "XML_New.xml", null);
				Patch_LogFile.Write("\t\t\tCreated XML file - " + Constants.BACKUP_PATH + "\\" + "XML_New.xml");
				m_objXmlNewWriter.Formatting = Formatting.Indented;
				m_objXmlNewWriter.WriteStartDocument(true);
				m_objXmlNewWriter.WriteComment("This file represents list of new files installed in the target system");
				// New_File_Info stays open for entries written through m_objXmlNewWriter until
				// XML_New_Close ends it.
				m_objXmlNewWriter.WriteStartElement("New_File_Info");
			}
			catch(Exception Ex)
			{
				intRet = Patch_Misc.Error_Handling(Ex, "XML", "XML_New_Create()");
			}
			return intRet;
		}

        /// <summary>
        /// This function Closes the opened XML_New.xml file
        /// </summary>
        /// <returns>
        /// 1 if succeeds
        /// 0 if fails
        /// </returns>
        public int XML_New_Close(int intNewFileCount)
		{
			int intRet = 1;
			Patch_LogFile.Write("");
			Patch_LogFile.Write("\t\tXML -> XML_New_Close");
			try
			{
				// XML_New_Create must have run first. The count is written as the final child of
				// New_File_Info.
				m_objXmlNewWriter.WriteElementString("New_File_Count",intNewFileCount.ToString());
				m_objXmlNewWriter.WriteEndElement();
				m_objXmlNewWriter.Flush();
				m_objXmlNewWriter.Close();
				Patch_LogFile.Write("\t\t\tXML file \\XML_New.xml is closed");
			}
			catch(Exception Ex)
			{
				intRet = Patch_Misc.Error_Handling(Ex, "XML", "XML_New_Close()");
			}
			return intRet;
		}


        /// <summary>
        /// This function creates XML_MSI.xml file in Installation directory (Backup path).
        /// </summary>
        /// <returns>
        /// 1 if succeeds
        /// 0 if fails
        /// </returns>
        public int XML_Msi_Create()
		{
			int intRet = 1;
			DirectoryInfo directoryInfo = null;
			try
			{
				Patch_LogFile.Write("");
				Patch_LogFile.Write("\t\tXML -> XML_Msi_Create()");
				directoryInfo = new DirectoryInfo(Constants.BACKUP_PATH);
				if(!directoryInfo.Exists)
					directoryInfo.Create();
                // Opens XML_MSI.xml the same way as the Old and New files, truncating any existing
                // copy.
                m_objXmlMsiWriter = new XmlTextWriter(Constants.BACKUP_PATH +"\\" + "XML_MSI.xml", null);
				Patch_LogFile.Write("\t\t\tCreated XML file - " + Constants.BACKUP_PATH +"\\" + "XML_MSI.xml");
				m_objXmlMsiWriter.Formatting = Formatting.Indented;
				m_objXmlMsiWriter.WriteStartDocument(true);
				m_objXmlMsiWriter.WriteComment("This file represents list of MSI files installed in the target system");
				// Msi_File_Info stays open for entries written through m_objXmlMsiWriter until
				// XML_Msi_Close ends it.
				m_objXmlMsiWriter.WriteStartElement("Msi_File_Info");
			}
			catch(Exception Ex)
			{
				intRet = Patch_Misc.Error_Handling(Ex, "XML", "XML_Msi_Create()");
			}
			return intRet;
		}

        /// <summary>
        /// This function Closes the opened XML_MSI.xml file
        /// </summary>
        /// <returns>
        /// 1 if succeeds
        /// 0 if fails
        /// </returns>
        public int XML_Msi_Close()
		{
			int intRet = 1;
			Patch_LogFile.Write("");
			Patch_LogFile.Write("\t\tXML -> XML_Msi_Close");
			try
			{
				// No count element is written here, unlike in the Old and New files, before the
				// root is ended.
				m_objXmlMsiWriter.WriteEndElement();
				m_objXmlMsiWriter.Flush();
				m_objXmlMsiWriter.Close();
				Patch_LogFile.Write("\t\t\tXML file \\XML_MSI.xml is closed");
			}
			catch(Exception Ex)
			{
				intRet = Patch_Misc.Error_Handling(Ex, "XML", "XML_Msi_Close()");
			}
			return intRet;
		}


		/// <summary>
		/// This function creates Patch_Info.xml file in Installation directory (Backup path).
		/// </summary>
		/// <returns>
		/// 1 if succeeds
		/// 0 if fails
		/// </returns>
		public int XML_PatchInfo_Create(string strFilePath)
		{
			int intRet = 1;
			
			try
			{
				Patch_LogFile.Write("");
				Patch_LogFile.Write("\t\tXML -> XML_PatchInfo_Create()");

				// The caller supplies the path, and its folder is not created here, so a missing
				// folder throws and the exception goes to Error_Handling. An existing file is
				// overwritten.
				m_objXmlPatchWriter = new XmlTextWriter(strFilePath, null);
				Patch_LogFile.Write("\t\t\tCreated XML file - " + strFilePath);
				m_objXmlPatchWriter.Formatting = Formatting.Indented;
				m_objXmlPatchWriter.WriteStartDocument(true);
				m_objXmlPatchWriter.WriteComment("This file represents list of Patches installed in the target system");
				m_objXmlPatchWriter.WriteStartElement("Patch_Info");
				// The root is ended at once, so the file holds only the declaration, the comment
				// and an empty Patch_Info element, and no entries are written here.
				m_objXmlPatchWriter.WriteEndElement();
				// The writer is closed within this call, so m_objXmlPatchWriter cannot be written
				// to afterwards.
				m_objXmlPatchWriter.Close();
				Patch_LogFile.Write("\t\t\tXML file PatchInfo.xml is closed");
			}
			catch(Exception Ex)
			{
				intRet = Patch_Misc.Error_Handling(Ex, "XML", "XML_PatchInfo_Create()");
			}
			return intRet;
		}
    }
}
