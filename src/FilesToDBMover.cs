/*
 * Moves audit events from JSON files in the subfolders of a source directory into a database, and
 * falls back to a local temp store when the database write fails. MoveData loops until StopProcess
 * is set. Each round starts a background thread that replays the temp store into the database,
 * then calls MoveDataOnce. MoveDataOnce walks the subfolders oldest first, parses each file, drops
 * events already seen, saves the rest and deletes each file once it is stored. MoveDataDelayed
 * makes one pass that checks for duplicates against the database events in a time window. A
 * self-rescheduling timer keeps a text file of operation names in step with the database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ParserInterfaces;
using Errors;
using DataAccessLayer;
using System.Threading;
using System.Text;
using System.Timers;
using System.Threading.Tasks;

namespace DataMover
{
    public class FilesToDBMover
    {
        #region Properties

        /// <summary>
        /// Marker file. A subfolder is deleted only when this file is present and every data file
        /// in it was stored.
        /// </summary>
        private const string _DELETE_FLAG_FILE = "DeleteFlag.txt";
        /// <summary>
        /// Compared with != on FileInfo.Extension, which is ordinal and case-sensitive, so a file
        /// ending in ".JSON" is not parsed.
        /// </summary>
        private const string _JSON_FORMAT_EXT = ".json";

        private IErrorHandler errorHandler;
        private string sourceDirectory;
        private IDalEvents dbDal;
        /// <summary>
        /// Fallback store in a TempStorage folder beside the source directory; StartTempToDBMove
        /// replays its contents into the database.
        /// </summary>
        private IDalEvents tempDal;
        /// <summary>
        /// Events used to filter duplicates out of the next parsed file. It is replaced after each
        /// stored batch, so in the normal loop it holds only the most recent batch.
        /// </summary>
        private IEnumerable<AuditEvent> auditEventsPrevious;
        /// <summary>
        /// Replay thread for the temp store; a new one is started only when this is null or no
        /// longer alive.
        /// </summary>
        private Thread threadTempToDB;
        private string tempStorageDir;
        public DatabaseInfo DestinationDB { get; set; }
        /// <summary>
        /// Read after each pass of MoveData, so a pass already running finishes before the loop
        /// ends.
        /// </summary>
        public bool StopProcess { get; set; }
        public event Action<string> StopNotification;
        public string ComponentName { get; set; }
        /// <summary>
        /// Serialises ParseEvents calls made through this instance.
        /// </summary>
        object Locker_ParseFile = new object();

        /// <summary>
        /// Optional callback that gets each non-empty, deduplicated batch after the save attempt,
        /// whether or not that attempt succeeded.
        /// </summary>
        public Action<IEnumerable<AuditEvent>> FillList { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Builds the ErrorLogs and TempStorage paths beside the source folder: for a source of
        /// C:\Data\RawData they are C:\Data\ErrorLogs and C:\Data\TempStorage. The source needs a
        /// parent directory, because Parent is dereferenced.
        /// </summary>
        public FilesToDBMover(string source, DatabaseInfo destination)
        {
            this.sourceDirectory = source;
            this.DestinationDB = destination;
            this.StopProcess = false;

            DirectoryInfo sourceDirInfo = new DirectoryInfo(sourceDirectory);
            errorHandler = FileErrorHandler.GetErrorHandler(sourceDirInfo.Parent.FullName + @"\ErrorLogs");

            tempStorageDir = sourceDirInfo.Parent.FullName + @"\TempStorage";
            tempDal = new TempStorageDal(tempStorageDir);
            // Creates the temp repository now, so later fallback saves have somewhere to write.
            tempDal.CreateRepository();
        }

        /// <summary>
        /// Timer callback. Each refresh sets up the next timer itself, so the chain goes on as long
        /// as every run reaches its end.
        /// </summary>
        private void checkForTime_Elapsed(object sender, ElapsedEventArgs e)
        {
            FetchOperationsAsync().ConfigureAwait(false);
        }

        private async Task FetchOperationsAsync_Old()
        {
            await Task.Delay(1);

            string opFilePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"\UA\UAOperationsDB";
            string filePathText = opFilePath + ".txt";
            if (File.Exists(filePathText))
                File.Delete(filePathText);

            if (!File.Exists(filePathText))
            {
                IDal<SampleTable> operationDal = new OperationDal(ConnectionStringBuilder.BuildWithDatabase(DestinationDB));
                List<string> operationsDB = operationDal.Search().Select(row => row.Name).Distinct().ToList();
                StreamWriter writerDB = new StreamWriter(opFilePath);
                foreach (var operation in operationsDB)
                {
                    writerDB.WriteLine(operation);
                }
                writerDB.Close();
                File.Move(opFilePath, filePathText);
            }

            var checkForTime = new System.Timers.Timer(30000);
            checkForTime.Elapsed += new ElapsedEventHandler(this.checkForTime_Elapsed);
            checkForTime.Enabled = true;
            checkForTime.AutoReset = false;
        }

        private static readonly object lockOperationsFile = new object();
        /// <summary>
        /// Reads UA\UAOperations.txt beside the entry assembly, adds any distinct operation names
        /// from the database that it lacks, and rewrites it in Unicode only when something was
        /// added. It then arms a one-shot timer to run again in 12 hours, or in 30 seconds after an
        /// error.
        /// </summary>
        private async Task FetchOperationsAsync()
        {
            // The await hands control back to the caller at once, so MoveData does not wait for
            // the database query or the file write.
            await Task.Delay(1);
            double timeRequiredToDo = 43200000;// 12 hour
            try
            {
                var filePathText = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"\UA\UAOperations.txt";

                // The lock object is static, so every instance in the process shares it, and one
                // refresh's read and rewrite cannot interleave with another's.
                lock (lockOperationsFile)
                {
                    List<string> operationsList = new List<string>();
                    if (File.Exists(filePathText))
                        operationsList = File.ReadAllLines(filePathText).ToList();

                    IDal<SampleTable> auditEventOperationsDal = new OperationDal(ConnectionStringBuilder.BuildWithDatabase(DestinationDB));
                    var operationsDB = auditEventOperationsDal.Search()
                                                                .Select(row => row.Name)
                                                                .Distinct()
                                                                .Where(operation => !operationsList.Contains(operation))
                                                                .ToList();
                    // Example: the file holds A and B, and the database has A, B and C. Only C
                    // passes the filter, and the file is rewritten as A, B, C.
                    if (operationsDB.Count() > 0)
                    {
                        operationsList.AddRange(operationsDB);
                        File.WriteAllLines(filePathText, operationsList, Encoding.Unicode);
                    }
                }
            }
            catch (Exception ex)
            {
                errorHandler.HandleError(ex.ToString());
                // After a failure the retry comes in 30 seconds instead of 12 hours.
                timeRequiredToDo = 30000;
            }

            // AutoReset is false, so each timer fires once; the next run creates its own timer.
            var timer = new System.Timers.Timer(timeRequiredToDo);
            timer.Elapsed += new ElapsedEventHandler(this.checkForTime_Elapsed);
            timer.Enabled = true;
            timer.AutoReset = false;
            timer.Start();
            GC.Collect();
        }

        /// <summary>
        /// Synchronous variant of the refresh. It reads the database and rewrites the file only
        /// when the file already exists, so it never creates it.
        /// </summary>
        private void FetchOperations()
        {
            double timeRequiredToDo = 43200000;// 12 hour
            try
            {
                var filePathText = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"\UA\UAOperations.txt";

                List<string> operationsList = new List<string>();
                if (File.Exists(filePathText))
                {
                    operationsList = File.ReadAllLines(filePathText).ToList();

                    IDal<SampleTable> auditEventOperationsDal = new OperationDal(ConnectionStringBuilder.BuildWithDatabase(DestinationDB));
                    var operationsDB = auditEventOperationsDal.Search()
                                                                .Select(row => row.Name)
                                                                .Distinct()
                                                                .Where(operation => !operationsList.Contains(operation))
                                                                .ToList();
                    if (operationsDB.Count() > 0)
                    {
                        operationsList.AddRange(operationsDB);
                        File.WriteAllLines(filePathText, operationsList, Encoding.Unicode);
                    }
                }
            }
            catch (Exception ex)
            {
                errorHandler.HandleError(ex.ToString());
                timeRequiredToDo = 30000;
            }

            var timer = new System.Timers.Timer(timeRequiredToDo);
            timer.Elapsed += new ElapsedEventHandler(this.checkForTime_Elapsed);
            timer.Enabled = true;
            timer.AutoReset = false;
        }

        /// <summary>
        /// Replaces dbDal with a new DalEvents for the current DestinationDB and makes sure its
        /// repository exists. It is called at the start of each pass and again when InfoUpdated is
        /// set.
        /// </summary>
        private void CreateRepository()
        {
            dbDal = new DalEvents(DestinationDB);
            dbDal.CreateRepository();
        }

        /// <summary>
        /// Starts a replay only when no replay thread is alive and TempStorage holds at least one
        /// file. XMLToDBMover gets DestinationDB.Clone() rather than the shared instance, and runs
        /// MoveData for the same component type on its own thread.
        /// </summary>
        private void StartTempToDBMove(string compType)
        {
            if (threadTempToDB == null || !threadTempToDB.IsAlive)
            {
                if (Directory.EnumerateFiles(tempStorageDir).Any())
                {
                    XMLToDBMover tempToDBMover = new XMLToDBMover(tempStorageDir, (DatabaseInfo) DestinationDB.Clone());
                    tempToDBMover.ComponentName = this.ComponentName;
                    ParameterizedThreadStart paramThreadStart = (param) =>
                                                                {
                                                                    tempToDBMover.MoveData(compType);
                                                                };

                    threadTempToDB = new Thread(paramThreadStart);
                    threadTempToDB.Start();
                }
            }
        }

        /// <summary>
        /// Returns a query over all audit events; callers add filters and ordering before calling
        /// ToList.
        /// </summary>
        private IQueryable<AuditEvent> GetRecordsFromDB()
        {
            IDal<AuditEvent> auditEventsDal = new AuditEventDal(ConnectionStringBuilder.BuildWithDatabase(DestinationDB));
            return auditEventsDal.Search();
        }

        /// <summary>
        /// Removes "(compType)" from ComponentName before asking the factory for a parser: with
        /// compType "X", "Name(X)" becomes "Name".
        /// </summary>
        private IParser GetParser(string compType)
        {
            var cn = ComponentName.Replace("(" + compType + ")", "");
            var factory = new ComponentParserFactory.ParserFactory();
            return factory.GetParser(compType, cn);
        }

        /// <summary>
        /// Runs one pass over the source folder and returns true only if no subfolders remain when
        /// it finishes. If any file in the pass was not stored, it sleeps 30 seconds before
        /// returning.
        /// </summary>
        private bool MoveDataOnce(string compType, IParser objParser, bool delayedEvents=false)
        {
            CreateRepository();

            DirectoryInfo sourceDirInfo = new DirectoryInfo(sourceDirectory);

            // Oldest folders come first. The query is deferred, so the final Count re-reads the
            // disk and folders deleted during the pass are not counted.
            IEnumerable<string> inputDirs = sourceDirInfo.EnumerateDirectories()
                .OrderBy(dir => dir.CreationTime)
                .Select(dir => dir.FullName);

            bool deleteSuccess = true;
            foreach (string inputDir in inputDirs)
            {
                DirectoryInfo dirInfo = new DirectoryInfo(inputDir);

                // Files are taken oldest first. This query is deferred too, so in delayed mode it
                // is enumerated once for Count and again for the loop.
                IEnumerable<string> files = dirInfo.EnumerateFiles()
                    .OrderBy(file => file.CreationTime)
                    .Select(file => file.FullName);


                FileInfo timeFile = null;
                // In delayed mode the duplicate filter is loaded from the database for a time
                // window, replacing the last batch, for each folder that has files.
                if (delayedEvents)
                {
                    if (files.Count() > 0)
                    {
                        DateTime timeEnd = DateTime.Now;
                        // Default window: the last 65 minutes up to now.
                        DateTime timeStart = timeEnd.AddMinutes(-65);

                        string timeFilePath = dirInfo.FullName + @"\TimeFile.txt";
                        if (File.Exists(timeFilePath))
                        {
                            timeFile = new FileInfo(timeFilePath);
                            string[] lines = File.ReadAllLines(timeFilePath);
                            // TimeFile.txt needs at least two lines, start then end. With a single
                            // line both defaults stay.
                            if (lines.Length > 1)
                            {
                                // A line that does not parse keeps that bound's default.
                                DateTime parsed;
                                if (DateTime.TryParse(lines[0], out parsed))
                                    timeStart = parsed;
                                if (DateTime.TryParse(lines[1], out parsed))
                                    timeEnd = parsed;
                            }
                        }

                        auditEventsPrevious = GetRecordsFromDB()
                                                .Where(evt => evt.When >= timeStart && evt.When <= timeEnd)
                                                .ToList();
                    }
                }

                bool deleteSuccessCurrentDir = true;
                FileInfo deleteFlagFile = null;

                foreach (string file in files)
                {
                    FileInfo fileInfo = new FileInfo(file);

                    if (fileInfo.Name == _DELETE_FLAG_FILE)
                    {
                        deleteFlagFile = fileInfo;
                        continue;
                    }

                    // Non-JSON files are left in place. They set deleteSuccess, which causes the
                    // 30-second sleep, but not deleteSuccessCurrentDir.
                    if (fileInfo.Extension != _JSON_FORMAT_EXT)
                    {
                        deleteSuccess = false;
                        continue;
                    }

                    bool writeSuccess = false;
                    bool writeToTempStorageSuccess = false;

                    try
                    {
                        IEnumerable<AuditEvent> events = null;
                        lock (Locker_ParseFile)
                        {
                            events = objParser.ParseEvents(file);
                        }

                        // A null result means there is nothing to store. The file is deleted, and
                        // continue skips the delete-and-log step below.
                        if (events == null)
                        {
                            fileInfo.Delete();
                            continue;
                        }
                        // Example: the previous batch holds e1 and e2, and the file parses to e2
                        // and e3. With the five-field comparer only e3 is kept.
                        if (auditEventsPrevious != null)
                        {
                            EqualityComparerAuditEvent comparer = new EqualityComparerAuditEvent();
                            events = events.Where(evt => !auditEventsPrevious.Contains(evt, comparer))
                                           .ToList();
                        }
                        else
                            events = events.ToList();

                        // A batch that filtering left empty counts as stored, so its file is
                        // deleted below without any write.
                        writeToTempStorageSuccess = true;
                        if (events.Count() > 0)
                        {
                            writeToTempStorageSuccess = false;
                            try
                            {
                                // When the connection info has changed, dbDal is rebuilt before
                                // saving and the flag is cleared.
                                if (DestinationDB.InfoUpdated)
                                {
                                    CreateRepository();
                                    DestinationDB.InfoUpdated = false;
                                }
                                writeSuccess = dbDal.SaveData(events);
                            }
                            catch (SysazoCustomException ex)
                            {
                                // Failures whose inner message is about a file used by another
                                // process are not written to the registry log; every failure still
                                // goes to errorHandler.
                                if (ex.InnerException.Message.Contains("because it is being used by another process") == false)
                                {
                                    RegErrorHandler objLog = new RegErrorHandler(@"SysazoAuditor Suite\SysazoAuditor Suite\ActLogs\" + ComponentName + @"\" + compType + @"\DT_INST");
                                    string dtFailure = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                                    string errorMsg = "Data Insertion failed on : " + dtFailure + ".\n Reason : " + ex.InnerException.Message;
                                    objLog.HandleError(errorMsg);
                                }
                                errorHandler.HandleError("Data saving to main db faild...\r\n" + ex);
                            }
                            // A false return or a caught exception sends the batch to the temp
                            // store instead.
                            if (writeSuccess == false)
                            {
                                writeToTempStorageSuccess = tempDal.SaveData(events);
                            }

                            // The duplicate filter moves on to this batch whenever it was stored
                            // in either place.
                            if (writeSuccess || writeToTempStorageSuccess)
                            {
                                auditEventsPrevious = events;
                            }

                            if (FillList != null)
                                FillList(events);

                        }
                    }
                    catch (SysazoCustomException ex)
                    {

                        // Catches this exception type from parsing or from the temp save. Both
                        // flags stay false in that case, so the file is kept and retried on the
                        // next pass.
                        if (ex.InnerException.Message.Contains("because it is being used by another process") == false)
                        {
                            RegErrorHandler objLog = new RegErrorHandler(@"SysazoAuditor Suite\SysazoAuditor Suite\ActLogs\" + ComponentName + @"\" + compType + @"\DT_INST");
                            string dtFailure = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                            string errorMsg = "Data Insertion failed on : " + dtFailure + ".\n Reason : " + ex.InnerException.Message;
                            objLog.HandleError(errorMsg);
                        }
                    }
                    catch (Exception ex)
                    {
                        errorHandler.HandleError(ex.ToString());
                    }

                    try
                    {
                        // A file is deleted only once it is stored. Otherwise the folder is marked
                        // as not deletable and the file is tried again on a later pass.
                        if (writeSuccess || writeToTempStorageSuccess)
                        {
                            fileInfo.Delete();
                            if (writeToTempStorageSuccess)
                            {
                                // Removes "RawData" from the source path and appends the file
                                // name: C:\X\RawData gives C:\X\SQLTimeStamp.txt.
                                string logFile = sourceDirectory.Replace("RawData", "") + @"SQLTimeStamp.txt";
                                if (File.Exists(logFile))
                                {
                                    // On a temp-store save, logs the time of the last successful
                                    // database insert, read from the timestamp file.
                                    RegErrorHandler objLog = new RegErrorHandler(@"SysazoAuditor Suite\SysazoAuditor Suite\ActLogs\" + ComponentName + @"\" + compType + @"\DT_INST");
                                    string dtPrevSuccess = File.ReadAllText(logFile);
                                    string msg = "Data Insertion Successful on : " + dtPrevSuccess;
                                    objLog.HandleError(msg);
                                }
                            }
                        }
                        else
                        {
                            deleteSuccessCurrentDir = false;
                        }

                        // On a database save, logs the current time and stores it as the new
                        // timestamp.
                        if (writeSuccess)
                        {
                            RegErrorHandler objLog = new RegErrorHandler(@"SysazoAuditor Suite\SysazoAuditor Suite\ActLogs\" + ComponentName + @"\" + compType + @"\DT_INST");
                            string dtSuccess = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                            string strMsg = "Data Insertion Successful on : " + dtSuccess;
                            objLog.HandleError(strMsg);

                            var timeStampFile = sourceDirectory.Replace("RawData", "") + @"SQLTimeStamp.txt";
                            if (File.Exists(timeStampFile))
                            {
                                // Deleting and then appending leaves the file holding only the
                                // newest timestamp.
                                File.Delete(timeStampFile);
                            }
                            File.AppendAllText(timeStampFile, dtSuccess);
                           
                        }
                    }
                    catch (Exception ex)
                    {
                        errorHandler.HandleError(ex.ToString());
                    }
                }

                // TimeFile.txt is removed once all files are stored. The folder itself is removed
                // only when the flag file was present too. Directory.Delete is not recursive, so
                // any leftover file makes it throw, and the error is logged.
                if (deleteSuccessCurrentDir)
                {
                    try
                    {
                        if (timeFile != null)
                            timeFile.Delete();
                        if (deleteFlagFile != null)
                        {
                            deleteFlagFile.Delete();
                            dirInfo.Delete();
                        }
                    }
                    catch (Exception ex)
                    {
                        errorHandler.HandleError(ex.ToString());
                    }
                }

                deleteSuccess = deleteSuccess && deleteSuccessCurrentDir;
            }

            if (!deleteSuccess)
            {
                Thread.Sleep(30000);
            }
            // True means the source has no folders left, and MoveData then sleeps 30 seconds.
            // False makes it start the next pass right away.
            return (0 == inputDirs.Count());
        }

        /// <summary>
        /// Sets up the parser and the repository, seeds the duplicate filter with the 100 newest
        /// database events, and starts the operations refresh. It then repeats replay-and-pass
        /// rounds until StopProcess is set.
        /// </summary>
        public void MoveData(string compType)
        {
            IParser objParser = null;
            try
            {
                objParser = GetParser(compType);
                CreateRepository();

                if (this.auditEventsPrevious == null)
                {
                    int numberOfEvents = 100;
                    IQueryable<AuditEvent> eventsDb = GetRecordsFromDB();
                    this.auditEventsPrevious = eventsDb.OrderByDescending(evt => evt.When)
                                                .Take(numberOfEvents)
                                                .ToList();
                }

                FetchOperationsAsync().ConfigureAwait(false);
            }
            catch (SysazoCustomException ex)
            {
                errorHandler.HandleError(ex.Message + " : " + ex.InnerException.Message);
            }
            catch (Exception ex)
            {
                errorHandler.HandleError(ex.ToString());
            }
            finally
            {
                // Runs even if setup failed, and checks every 30 seconds until the source
                // directory exists.
                while (!Directory.Exists(sourceDirectory))
                    Thread.Sleep(30000);
            }

            do
            {
                try
                {
                    StartTempToDBMove(compType);
                    bool deleteSuccess = false;
                    // Short pause between starting the replay thread and the pass.
                    Thread.Sleep(100);
                    deleteSuccess = MoveDataOnce(compType, objParser);
                    if (this.StopProcess)
                        break;

                    if (deleteSuccess)
                        Thread.Sleep(30000);
                }
                catch (SysazoCustomException ex)
                {
                    // Also appended to the Cloud Error log beside the executing assembly.
                    WriteErrorLog("MoveData  -> " + ex.Message);

                    if (ex.InnerException.Message.Contains("because it is being used by another process") == false)
                    {
                        errorHandler.HandleError(ex.Message + " : " + ex.InnerException.Message);

                        RegErrorHandler objLog = new RegErrorHandler(@"SysazoAuditor Suite\SysazoAuditor Suite\ActLogs\" + ComponentName + @"\" + compType + @"\DT_INST");
                        string dtFailure = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                        string errorMsg = "Data Insertion failed on : " + dtFailure + ".\n Reason : " + ex.InnerException.Message;
                        objLog.HandleError(errorMsg);
                    }

                    // After any error the loop waits 30 seconds before the next round.
                    Thread.Sleep(30000);
                }
                catch (Exception ex)
                {
                    errorHandler.HandleError(ex.ToString());
                    Thread.Sleep(30000);
                }
            }
            while (!StopProcess);
            // Raised once, with ComponentName, after the loop has ended.
            if (StopNotification != null)
                StopNotification(ComponentName);
        }

        /// <summary>
        /// One pass in delayed mode, with no loop and no temp replay. MoveDataOnce still calls
        /// CreateRepository, which replaces the dbDal set here.
        /// </summary>
        public void MoveDataDelayed(string compType)
        {
            try
            {
                IParser objParser = GetParser(compType);
                dbDal = new DalEvents(DestinationDB);

                MoveDataOnce(compType, objParser, true);
            }
            catch (SysazoCustomException ex)
            {
                errorHandler.HandleError(ex.Message + " : " + ex.InnerException.Message);
            }
            catch (Exception ex)
            {
                errorHandler.HandleError(ex.ToString());
            }
        }

        #endregion

        #region HelperMethods
        /// <summary>
        /// Appends a timestamped line to Cloud Error\ErrorLogs.txt, then deletes any .txt file in
        /// that folder above 1 MB, including the one just written, so the log starts over. All
        /// exceptions are swallowed.
        /// </summary>
        internal static void WriteErrorLog(string Errors)
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                var dir = Path.GetDirectoryName(assembly.Location);
                var newFolder = dir + @"\Cloud Error";
                if (!Directory.Exists(newFolder))
                    Directory.CreateDirectory(newFolder);

                File.AppendAllText(newFolder +
                                   @"\ErrorLogs.txt",
                                   DateTime.Now + "    " + Errors +
                                   Environment.NewLine);
                var logFiles = Directory.EnumerateFiles(newFolder, "*.txt");
                foreach (var itemLog in logFiles)
                {
                    if (File.Exists(itemLog))
                    {
                        if (GetFileSizeInMB(itemLog) > 1)
                        {
                            File.Delete(itemLog);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Example: 1572864 bytes gives 1.5. It returns 0 when the size cannot be read.
        /// </summary>
        internal static double GetFileSizeInMB(string str_FilePath)
        {
            double FileSize = 0;
            try
            {
                FileInfo file = new FileInfo(str_FilePath);
                FileSize = file.Length / 1024.0f / 1024.0f;
            }
            catch (Exception)
            {
            }
            return FileSize;
        }
        #endregion
    }
}
