/*
 * Keeps per-message retry schedules so that queue workers can defer messages whose handler asked
 * for a retry and fail them once a maximum duration is exceeded. RepetitionItem holds one
 * message's timing. RepetitionManager is a singleton that holds the items in a dictionary guarded
 * by one lock; Initialize creates it from app settings and loads XML files kept under the
 * executable's directory. CanExecute also starts a periodic background backup that rewrites those
 * files and drops entries not checked recently, and Terminate saves once more at shutdown.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using SELBENOR.ServiceContract.Common;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing
{
    /// <summary>
    /// Stored as one XML file per message. XmlSerializer uses the public parameterless constructor,
    /// and the stored values then overwrite its defaults.
    /// </summary>
    public class RepetitionItem
    {
        /// <summary>
        /// Static defaults shared by all items and set by RepetitionManager.Initialize; they only
        /// affect items created afterwards.
        /// </summary>
        private static TimeSpan _maxRepetitionInterval = new TimeSpan(0, 0, 1440, 0); // 24 Stunden als Default
        private static int _defaultRepetitionInterval = 0;

        public RepetitionItem() : this("") { }
        /// <summary>
        /// With the defaults, NextTry equals FirstTry (0 minutes) and GiveUpTime is FirstTry plus
        /// 24 hours. NumberTries starts at 1 because Update creates an item after a Retry result.
        /// </summary>
        public RepetitionItem(String messageId)
        {
            Interval = _defaultRepetitionInterval;
            MessageId = messageId;
            FirstTry = DateTime.Now;
            NextTry = FirstTry.AddMinutes(Interval);
            LastAccessTime = FirstTry;
            GiveUpTime = FirstTry.Add(_maxRepetitionInterval);
            NumberTries = 1;
        }

        public String MessageId
        {
            get;
            set;
        }
        public DateTime FirstTry
        {
            get;
            set;
        }
        public DateTime NextTry
        {
            get;
            set;
        }
        public DateTime LastAccessTime
        {
            get;
            set;
        }
        public DateTime GiveUpTime
        {
            get;
            set;
        }
        public int NumberTries
        {
            get;
            set;
        }
        public int Interval
        {
            get;
            set;
        }  // Minuten

        /// <summary>
        /// Past GiveUpTime it returns false and changes nothing. Otherwise it counts the try and
        /// schedules the next one Interval minutes from now, e.g. Interval 10 gives a NextTry ten
        /// minutes later.
        /// </summary>
        public bool IncrementCounter()
        {
            DateTime now = DateTime.Now;
            if (now > GiveUpTime)
            {
                return false;
            }
            ++NumberTries;
            NextTry = now.AddMinutes(Interval);
            return true;
        }

        /// <summary>
        /// Records the access even when the answer is no, and SaveContext uses that time to drop
        /// entries left unchecked too long.
        /// </summary>
        public bool CanExecute()
        {
            LastAccessTime = DateTime.Now;
            return LastAccessTime >= NextTry;
        }

        public static void SetMaxRepetitionInterval(TimeSpan duration)
        {
            _maxRepetitionInterval = duration;
        }

        public static void SetDefaultRepetitionInterval(int duration)
        {
            _defaultRepetitionInterval = duration;
        }
    }

    internal class RepetitionManager
    {
        private Dictionary<String, RepetitionItem> _dctRepetitions;
        private object _lockObject;
        /// <summary>
        /// Derived from the milliseconds given to Initialize, e.g. 30000 becomes 30.
        /// </summary>
        private int _workerTimerInterval; // Sekunden
        private string _rootPath;
        private DateTime _nextBackup;
        private Task _backupTask;
        private int _backupDuration = 120; // 120 Minuten als Default
        //  -- 0 = idle
        //  -- 1 = saving context
        private int _backupTaskIsRunning;

        // Singleton
        private static RepetitionManager _instance;
        protected RepetitionManager(int workerInterval)
        {
            _lockObject = new object();
            _dctRepetitions = new Dictionary<string, RepetitionItem>();
            _workerTimerInterval = workerInterval / 1000;
            _rootPath = String.Empty;
            _nextBackup = DateTime.Now.AddMinutes(_backupDuration);
            _backupTask = null;
            _backupTaskIsRunning = 0;
        }

        /// <summary>
        /// Changing the duration shifts the pending backup by the difference. For example, the
        /// constructor schedules 120 minutes ahead, and setting 60 moves the backup to 60 minutes
        /// ahead.
        /// </summary>
        public int BackupDuration
        {
            get { return _backupDuration; }
            set
            {
                if (value != _backupDuration)
                {
                    int delta = value - _backupDuration;
                    _backupDuration = value;
                    _nextBackup = _nextBackup.AddMinutes(delta);
                }
            }
        }

        /// <summary>
        /// Each file holds one item. A file that fails to deserialize, or whose MessageId is
        /// already in the dictionary, throws and is deleted. A missing directory leaves the
        /// dictionary empty, while _rootPath stays set so that SaveContext can still write later.
        /// </summary>
        protected void LoadContext()
        {
            try
            {
                _rootPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"Daten\0\0\Logs\SELBENOR-Processing\Repetition");
                if (Directory.Exists(_rootPath))
                {
                    XmlSerializer reader =
                            new XmlSerializer(typeof(RepetitionItem));
                    string[] fileNames = Directory.GetFiles(_rootPath);
                    foreach (string fileName in fileNames)
                    {
                        try
                        {
                            using (FileStream file = new FileStream(fileName, FileMode.Open))
                            {
                                RepetitionItem retry =
                                    (RepetitionItem) reader.Deserialize(file);
                                _dctRepetitions.Add(retry.MessageId, retry);
                                file.Close();
                            }
                        }
                        catch (Exception)
                        {
                            TraceWorker.Trace(System.Diagnostics.TraceEventType.Warning, String.Format("Datei {0} enthält keine Informationen für die Wiederholkontrolle, wird gelöscht", fileName));
                            try
                            {
                                File.Delete(fileName);
                            }
                            catch (Exception) { }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TraceWorker.Trace(ex, "RepetitionManager: Laden des Wiederholkontexts fehlgeschlagen");
            }
        }

        protected void SaveContext()
        {
            // Without a path set by LoadContext nothing is saved.
            if (!String.IsNullOrEmpty(_rootPath))
            {
                // Files are written to a sibling ".new" directory and swapped in at the end, so a
                // failure while writing leaves the previous backup directory in place.
                string newDirectoryName = _rootPath + ".new";
                try
                {
                    // new-Verzeichnis für den temporäre Ablage
                    DirectoryInfo directoryInfo = new DirectoryInfo(newDirectoryName);
                    if (directoryInfo.Exists)
                    {
                        foreach (FileInfo fileInfo in directoryInfo.GetFiles())
                        {
                            fileInfo.Delete();
                        }
                    }
                    else
                    {
                        directoryInfo.Create();
                    }

                    // Liste der zu löschenden MessageIds bilden
                    List<string> idList = new List<string>();
                    // Entries not accessed within five worker intervals, and at least 300 seconds,
                    // are dropped instead of saved: 30 s gives 300 s and 120 s gives 600 s.
                    int currentThreshold = _workerTimerInterval < 60 ? 300 : _workerTimerInterval * 5;

                    XmlSerializer writer =
                                new XmlSerializer(typeof(RepetitionItem));
                    DateTime now = DateTime.Now;
                    foreach (var dctEntry in _dctRepetitions)
                    {
                        if(dctEntry.Value.LastAccessTime.AddSeconds(currentThreshold) < now)
                        {
                            idList.Add(dctEntry.Key);
                        }
                        else
                        {
                            string fileName = Path.Combine(newDirectoryName, dctEntry.Key + ".xml");
                            try
                            {
                                using (FileStream file = new FileStream(fileName, FileMode.Create))
                                {
                                    writer.Serialize(file, dctEntry.Value);
                                    file.Close();
                                }
                            }
                            catch (Exception)
                            {
                                // An entry whose file cannot be written stays in memory, and only
                                // the possibly partial file is removed.
                                TraceWorker.Trace(System.Diagnostics.TraceEventType.Warning, String.Format("RepetitionManager: Sicherungsdatei {0} kann nicht angelegt werden", fileName));
                                try
                                {
                                    //  evtl. fehlerhafte oder nicht vollständig angelegte Datei löschen
                                    if(File.Exists(fileName))
                                    {
                                        File.Delete(fileName);
                                    }
                                }
                                catch (Exception) { }
                            }
                        }
                    }

                    // nicht mehr gültige Einträge aus der Kontrolle entfernen
                    foreach (string id in idList)
                    {
                        // Removal happens after the loop because a Dictionary cannot be changed
                        // while it is being enumerated. The dropped entries leave retry control in
                        // memory as well.
                        _dctRepetitions.Remove(id);
                    }

                    // altes Sicherungsverzeichnis löschen und neu angelegtes ersetzen
                    if(Directory.Exists(_rootPath))
                    {
                        Directory.Delete(_rootPath, true);
                    }

                    // neues Sicherungsverzeichnis umbenennen
                    if (!Directory.Exists(_rootPath))
                    {
                        Directory.Move(newDirectoryName, _rootPath);
                    }
                    else
                    {
                        TraceWorker.Trace(System.Diagnostics.TraceEventType.Warning, String.Format("RepetitionManager: Altes Sicherungsverzeichnis {0} kann gelöscht werden.\nSicherung wird nicht angelegt.", _rootPath));
                        Directory.Delete(newDirectoryName, true);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure abandons this save and removes the partly written new directory.
                    TraceWorker.Trace(ex, "Sicherungskontext für die Wiederholkontrolle wird nicht angelegt");
                    try
                    {
                        if (Directory.Exists(newDirectoryName))
                        {
                            Directory.Delete(newDirectoryName, true);
                        }
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Runs on a background task with lowered priority and holds the lock for the whole save,
        /// so CanExecute, Add and Update wait meanwhile. Clearing the flag afterwards allows the
        /// next backup.
        /// </summary>
        private void PerformBackup()
        {
            try
            {
                Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
                Monitor.Enter(_lockObject);
                SaveContext();
            }
            finally
            {
                Monitor.Exit(_lockObject);
                Thread.CurrentThread.Priority = ThreadPriority.Normal;
            }
            Interlocked.CompareExchange(ref _backupTaskIsRunning, 0, 1);
        }

        /// <summary>
        /// Reads the flag atomically. When no backup is running the context is saved directly;
        /// otherwise it waits up to one second for the running backup instead of saving again.
        /// </summary>
        protected void SaveRepetitionContext()
        {
            if (Interlocked.CompareExchange(ref _backupTaskIsRunning, 0, 0) == 0)
            {
                SaveContext();
                return;
            }
            // BackupTask läuft noch
            _backupTask.Wait(1000); // noch 1 Sekunde auf das Beenden des Sicherungsvorgangs warten
        }

        /// <summary>
        /// A message without an entry may always run, and with one the item's NextTry decides.
        /// </summary>
        public bool CanExecute(String messageId, out bool haveRetryContext)
        {
            bool result = true;

            lock (_lockObject) {
                RepetitionItem repetition;
                haveRetryContext = _dctRepetitions.TryGetValue(messageId, out repetition);
                if(haveRetryContext)
                {
                    result = repetition.CanExecute();
                }
            }

            // Once _nextBackup has passed, a background backup starts. The compare-exchange allows
            // only one backup task at a time, and a due time reached while one is still running is
            // skipped until the next period.
            if (DateTime.Now > _nextBackup)
            {
                _nextBackup = DateTime.Now.AddMinutes(_backupDuration);
                if (Interlocked.CompareExchange(ref _backupTaskIsRunning, 1, 0) == 0)
                {
                    _backupTask = Task.Factory.StartNew(() => PerformBackup());
                }
            }

            return result;
        }

        /// <summary>
        /// An entry already present is left unchanged. NextTry is shifted by the difference to the
        /// default interval, so it ends up FirstTry plus interval. Minutes are truncated, e.g. 90
        /// seconds gives 1.
        /// </summary>
        public void Add(String messageId, TimeSpan interval)
        {
            lock (_lockObject)
            {
                if (!_dctRepetitions.ContainsKey(messageId))
                {
                    RepetitionItem item = new RepetitionItem(messageId);
                    int intervalMinutes = (int)interval.TotalMinutes;
                    item.NextTry = (item.NextTry).AddMinutes(intervalMinutes - item.Interval);  // jetzt auf mehr korrigieren
                    item.Interval = intervalMinutes;

                    _dctRepetitions.Add(item.MessageId, item);
                }
            }
        }

        /// <summary>
        /// Same as the other overload, but the give-up time is FirstTry plus maxInterval instead of
        /// the static maximum.
        /// </summary>
        public void Add(String messageId, TimeSpan pollInterval, TimeSpan maxInterval)
        {
            lock (_lockObject)
            {
                if (!_dctRepetitions.ContainsKey(messageId))
                {
                    RepetitionItem item = new RepetitionItem(messageId);
                    int intervalMinutes = (int)pollInterval.TotalMinutes;
                    item.NextTry = item.NextTry.AddMinutes(intervalMinutes - item.Interval);  // jetzt auf mehr korrigieren
                    item.Interval = intervalMinutes;
                    item.GiveUpTime = item.FirstTry.Add(maxInterval);

                    _dctRepetitions.Add(item.MessageId, item);
                }
            }
        }

        /// <summary>
        /// QueueWorker calls this after handling when a retry entry exists or the result is Retry.
        /// </summary>
        public void Update(LMGMessage message)
        {
            lock (_lockObject)
            {
                if (message.HandlerResult == HandlerResultType.Retry)
                {
                    RepetitionItem repetition;

                    if (_dctRepetitions.TryGetValue(message.MessageId, out repetition))
                    {
                        // Past the give-up time the entry is dropped and the result is changed to
                        // Failed, which QueueWorker then handles as a failed message.
                        // NumberRetries still receives the final count.
                        if (!repetition.IncrementCounter())
                        {
                            _dctRepetitions.Remove(message.MessageId);
                            message.HandlerResult = HandlerResultType.Failed;
                            TraceWorker.Trace(TraceEventType.Error, message, "Repetitionmanager: Die maximale Wiederholdauer ist überschritten, die Nachricht wird in das Failed-Verzeichnis verschoben.");
                        }
                        message.NumberRetries = repetition.NumberTries;
                    }
                    else
                    {
                        // On a first retry a new item uses the default interval. The exception is
                        // a first exception that is a repairable message exception with a
                        // non-negative Duration: that Duration sets the interval in minutes, e.g.
                        // Duration 30 puts NextTry 30 minutes after now.
                        repetition = new RepetitionItem(message.MessageId);
                        Exception ex = message.Exceptions.FirstOrDefault();
                        if (ex is SELBENORRepairableMessageException)
                        {
                            SELBENORRepairableMessageException rmex = ex as SELBENORRepairableMessageException;
                            if (rmex.Duration >= 0) // negative Werte sind nicht zulässig.
                            {
                                repetition.NextTry = repetition.NextTry.AddMinutes(rmex.Duration - repetition.Interval);  // jetzt auf mehr korrigieren
                                repetition.Interval = rmex.Duration;
                            }
                        }
                        _dctRepetitions.Add(repetition.MessageId, repetition);
                    }
                }
                else if (message.HandlerResult == HandlerResultType.Successfull)
                {
                    // wegen der Statusmeldung im Log
                    RepetitionItem repetition;
                    // The count is copied before removal so that the success log can report the
                    // retries.
                    if (_dctRepetitions.TryGetValue(message.MessageId, out repetition))
                    {
                        message.NumberRetries = repetition.NumberTries;
                    }
                    _dctRepetitions.Remove(message.MessageId);
                }
                else
                {
                    // Failed, OutOfMemory and any other result end retry control for the message.
                    _dctRepetitions.Remove(message.MessageId);
                }
            }
        }

        // Die Wiederholzeiten sind in Minuten gerundet
        public int GetDuration(string messageId)
        {
            // Takes the larger of the worker interval and the item's interval in seconds. The
            // value is rounded up to whole worker intervals and then up to minutes: a 45 s worker
            // with Interval 2 gives 120 s, then 135 s, then 3 minutes. Without an entry, 45 s
            // gives 1 minute.
            int seconds = _workerTimerInterval;
            lock (_lockObject)
            {
                RepetitionItem repetition;

                if (_dctRepetitions.TryGetValue(messageId, out repetition))
                {
                    int secondsRetry = repetition.Interval * 60;
                    if (seconds < secondsRetry)
                    {
                        seconds = secondsRetry;
                    }
                }
            }

            // seconds auf ein volles Vielfaches vom Timer-Intervall aufrunden 
            seconds = ((seconds + _workerTimerInterval - 1) / _workerTimerInterval) * _workerTimerInterval;

            // seconds aufrunden auf die nächsten Minuten
            return ((seconds + 60 - 1) / 60);
        }

        /// <summary>
        /// Must run before any QueueWorker pass uses Instance. Backup files are loaded before the
        /// static defaults are set, and each loaded item keeps its stored values.
        /// </summary>
        public static void Initialize(int workerInterval)
        {
            _instance = new RepetitionManager(workerInterval);
            _instance.LoadContext();

            int intervalMax = 1440; // 24 h
            int upperLimit = 72 * 60;
            string sMaxInterval = ConfigurationManager.AppSettings["MaxRepetitionInterval"];
            // A value that does not parse keeps the 24 h. The clamp caps valid values at 72 hours.
            if (!String.IsNullOrEmpty(sMaxInterval) && Int32.TryParse(sMaxInterval, out int parsedMax))
            {
                intervalMax = parsedMax;
                if (intervalMax > upperLimit)
                {
                    intervalMax = upperLimit;
                }
            }
            RepetitionItem.SetMaxRepetitionInterval(new TimeSpan(0, 0, intervalMax, 0));

            int defaultRepetitionInterval = 0; // 0-Minuten;
            string sDefaultRepetitionInterval = ConfigurationManager.AppSettings["DefaultRepetitionInterval"];
            if (!String.IsNullOrEmpty(sDefaultRepetitionInterval) && Int32.TryParse(sDefaultRepetitionInterval, out defaultRepetitionInterval))
            {
                // Negative values are raised to 0.
                if (defaultRepetitionInterval < 0)
                {
                    defaultRepetitionInterval = 0;
                }
            }
            RepetitionItem.SetDefaultRepetitionInterval(defaultRepetitionInterval);

            // The backup period is clamped to 15 to 1440 minutes, e.g. 5 becomes 15 and 2000
            // becomes 1440. It is applied through BackupDuration, so the first scheduled backup
            // moves accordingly.
            int backupRepetitionInterval = 120;
            upperLimit = 1 * 24 * 60;
            int lowerLimit = 15;
            string sBackupRepetitionInterval = ConfigurationManager.AppSettings["BackupRepetitionInterval"];
            if (!String.IsNullOrEmpty(sBackupRepetitionInterval) && Int32.TryParse(sBackupRepetitionInterval, out backupRepetitionInterval))
            {
                if (backupRepetitionInterval > upperLimit)
                {
                    backupRepetitionInterval = upperLimit;
                }
                if (backupRepetitionInterval < lowerLimit)
                {
                    backupRepetitionInterval = lowerLimit;
                }
            }
            _instance.BackupDuration = backupRepetitionInterval;
        }

        /// <summary>
        /// Saves the context once more at shutdown, and does nothing if Initialize never ran.
        /// </summary>
        public static void Terminate()
        {
            if (_instance != null)
            {
                _instance.SaveRepetitionContext();
            }
        }


        public static RepetitionManager Instance
        {
            get
            {
                return _instance;
            }
        }
    }
}
