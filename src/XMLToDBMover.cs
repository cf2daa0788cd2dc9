/*
 * Moves XML audit-event files from a source directory into a database, oldest file first. MoveData
 * parses each .xml file into AuditEvent objects and saves them through a DAL built from
 * DestinationDB, rebuilding that DAL whenever DestinationDB.InfoUpdated is set. A file is deleted
 * after a successful save or when it parses to no events. Errors are passed to a handler rooted at
 * an ErrorLogs folder beside the source directory, and each successful save also records its time
 * in a log and a timestamp file.
 */
using System;
using System.Linq;
using Errors;

namespace DataMover
{
    using System.Collections.Generic;
    using System.IO;
    using ParserFactory;
    using ParserInterfaces;
    using XMLManager;

    public class XMLToDBMover
    {
        private IErrorHandler errorHandler;
        private string sourceDirectory;
        private IDalEvents dbDal;
        public string ComponentName;

        public DatabaseInfo DestinationDB
        {
            get;
            set;
        }

        public XMLToDBMover(string source, DatabaseInfo destination)
        {
            this.sourceDirectory = source;
            this.DestinationDB = destination;
            DirectoryInfo sourceInfo = new DirectoryInfo(this.sourceDirectory);
            // The error folder sits in the source's parent: a source of C:\Data\RawData logs to
            // C:\Data\ErrorLogs.
            this.errorHandler = FileErrorHandler.GetErrorHandler(sourceInfo.Parent.FullName + "\\ErrorLogs");
        }

        public void MoveData(string compType)
        {
            //Create DAL Object

            this.dbDal = new DataAccessLayer.DalEvents(this.DestinationDB);

            //Create Instance of XMLParser

            XMLParser xmlParser = new XMLParser();

            // Each file has its own try blocks so one bad file does not stop the loop; this outer
            // catch only sees failures in listing the directory.
            try
            {
                //Acquire Directory Information

                DirectoryInfo sourceInfo = new DirectoryInfo(sourceDirectory);

                // Sorting by creation time saves events in the order their files were written.
                IEnumerable<string> orderedSource = sourceInfo.EnumerateFiles().OrderBy(file => file.CreationTime).Select(file => file.FullName);

                foreach (string fileName in orderedSource)
                {
                    FileInfo fileInfo = new FileInfo(fileName);
                    // The extension test is exact and case-sensitive, so a file ending in .XML is
                    // skipped and left in place.
                    if (fileInfo.Extension == ".xml")
                    {
                        //Parse XML File
                        bool success = false;
                        bool parsed = false;

                        try
                        {
                            IEnumerable<AuditEvent> auditEvents = (IEnumerable<AuditEvent>)xmlParser.ParseXML(fileName, typeof(List<AuditEvent>));
                            // parsed is reset to false when events exist, so it stays true only
                            // for an empty result; if ParseXML throws, both flags stay false and
                            // the file is kept for a later run.
                            parsed = true;
                            if (auditEvents.Count() > 0)
                            {
                                parsed = false;
                                // A new DAL and repository are built only after the destination
                                // info changes; clearing the flag lets later files reuse them.
                                if (this.DestinationDB.InfoUpdated)
                                {
                                    this.dbDal = new DataAccessLayer.DalEvents(this.DestinationDB);
                                    this.dbDal.CreateRepository();
                                    this.DestinationDB.InfoUpdated = false;
                                }
                                success = dbDal.SaveData(auditEvents);                                
                            }
                        }
                        catch (SysazoCustomException customEx)
                        {
                            this.errorHandler.HandleError(customEx.Message + " : " + customEx.InnerException.Message);
                        }
                        catch (Exception ex)
                        {
                            this.errorHandler.HandleError(ex.ToString());
                        }
                        try
                        {
                            if (success || parsed)
                            {

                                fileInfo.Delete();
                            }
                            if (success)
                            {
                                RegErrorHandler insertLog = new RegErrorHandler(@"SysazoAuditor Suite\SysazoAuditor Suite\ActLogs\" + this.ComponentName + "\\" + compType + @"\DT_INST");
                                string lastWriteTime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                                string logMessage = "Data Insertion Successful on : " + lastWriteTime;
                                insertLog.HandleError(logMessage);
                                /* SQL TimeStamp Persistence for lessdata transfer*/
                                string filePath = sourceDirectory.Replace(@"RawData", "") + "SQLTimeStamp.txt";
                                if (File.Exists(filePath))
                                {
                                    File.Delete(filePath);
                                }
                                File.AppendAllText(filePath, lastWriteTime);
                            }
                        }
                        catch (Exception ex)
                        {
                            this.errorHandler.HandleError(ex.ToString());
                        }
                    }
                }
            }
            catch (SysazoCustomException customEx)
            {
                this.errorHandler.HandleError(customEx.Message + " : " + customEx.InnerException.Message);
            }
            catch (Exception ex)
            {
                this.errorHandler.HandleError(ex.ToString());
            }
        }
    }
}
