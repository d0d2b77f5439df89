/*
 * Runs as a Windows service, or in console mode, that starts two child processes and relays text
 * lines between them: a signalling pipe (SignalPipe.exe, or the bundled java.exe running
 * SecureTunnel.jar when a registry flag is 1) and rtcPipe.exe. OnStart hands off to StartThings on
 * a background task, which kills leftover copies, reads credentials from the registry, builds both
 * processes and wires up their output, error and exit events. JSON-looking lines from the pipe go
 * to rtcPipe's stdin, and other pipe lines update _state or trigger side messages; JSON from
 * rtcPipe is routed by its ipc_type field. Power and session events reach the children as stdin
 * commands, and a child that exits is restarted while _recoverPipe is true. OnStop clears that
 * flag first, then asks both children to exit and kills them if they outlast a timeout.
 */
using System.Threading.Tasks;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Reflection;
using NLog;
namespace BralaTix
{
    public sealed class DRASANORTunnel : ServiceBase
    {
        /// <summary>
        /// Sets the service name and the power and session flags before any start request arrives.
        /// </summary>
        public DRASANORTunnel()
        {
            InitializeComponent();
            PopulateProps();
        }

        private Dictionary<string, string> _props = new Dictionary<string, string>();
        private void PopulateProps()
        {
        }

        /// <summary>
        /// Signalling child, assigned in StartThings, which runs on a background task after OnStart
        /// has already returned; its stdout is parsed by output_data_reader.
        /// </summary>
        private Process PipeProcess { get; set; }
        /// <summary>
        /// Assigned only in the non-spawning branch of StartThings; when rtcPipe is launched into
        /// user sessions instead, all traffic to it goes through RtcPipeManager.
        /// </summary>
        private Process RTCProcess { get; set; }

        private const Boolean LogOutput = true;
        private const Boolean LogError = true;

        /// <summary>
        /// Code handled by OnCustomCommand; Windows reserves service control codes 128 to 255 for
        /// user-defined commands, and 132 lies in that range.
        /// </summary>
        private enum SimpleServiceCommands
        {
            StateDumpCommand = 132
        }
        /// <summary>
        /// Set true in StartThings and false at the start of CleanupFunction; both Exited handlers
        /// restart their child only while it is true.
        /// </summary>
        private bool _recoverPipe;
        /// <summary>
        /// Last known phase, set at start, recovery and cleanup and from status text in
        /// ProcessOutput; it is only logged, for example by StateDump.
        /// </summary>
        private ProcessState _state;
        /// <summary>
        /// Forwards only the four connect and disconnect reasons, sending the numeric enum value;
        /// for example a remote connect (3) in session 2 is sent as "session_change 3 2".
        /// </summary>
        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
      int sessionId = changeDescription.SessionId;
      switch (changeDescription.Reason)
      {
        case SessionChangeReason.RemoteConnect:
        case SessionChangeReason.RemoteDisconnect:
        case SessionChangeReason.ConsoleConnect:
        case SessionChangeReason.ConsoleDisconnect:
          SendSessionChange((int)changeDescription.Reason, sessionId);
          break;
        default:
          break;
      }

      base.OnSessionChange(changeDescription);
    }

    /// <summary>
    /// Sends plain text commands to the pipe's stdin. QuerySuspend and Suspend both send "suspend",
    /// so a query followed by the real suspend sends it twice.
    /// </summary>
    protected override bool OnPowerEvent(PowerBroadcastStatus status)
    {
      switch (status)
      {
        case PowerBroadcastStatus.ResumeCritical:
        case PowerBroadcastStatus.ResumeSuspend:
          _log.Info("resuming system from serviceEvent");
          PipeProcess.StandardInput.WriteLine("wakeup");
          PipeProcess.StandardInput.Flush();
          break;
        case PowerBroadcastStatus.Suspend:
        case PowerBroadcastStatus.QuerySuspend:

          PipeProcess.StandardInput.WriteLine("suspend");
          PipeProcess.StandardInput.Flush();
          _log.Info("system suspending");
          break;
        default:
          break;
      }

      return base.OnPowerEvent(status);
    }
        /// <summary>
        /// Replaced by the "rescuetunnel" logger in console mode; the name decides which NLog rules
        /// receive the output.
        /// </summary>
        private Logger _log = LogManager.GetLogger("securetunnel");
        /// <summary>
        /// Returns right away so the start request completes quickly; all process startup runs in
        /// StartThings on a thread-pool task.
        /// </summary>
        protected override void OnStart(string[] args)
        {

      base.OnStart(args);
            _state = ProcessState.Inactive;
            // Console mode must be set before StartThings runs, because StartThings reads service_
            // to choose the registry hive.
            if (args.Length >0 && args[0] == "console")
            {
                service_ = false;
                _log = LogManager.GetLogger("rescuetunnel");
            }
            Task.Factory.StartNew(() => this.StartThings());
        }
        /// <summary>
        /// Kills any running rtcPipe and SignalPipe processes by name, whoever owns them; failures
        /// such as access denied or an already-exited process are swallowed.
        /// </summary>
        private void CheckRunning() {
            Process[] RtcPipeProcesses = Process.GetProcessesByName("rtcPipe");
            if (RtcPipeProcesses.Length > 0)
            { 
                foreach( Process p in RtcPipeProcesses)
                {
                    try
                    {
                        p.Kill();
                    } catch (Exception e)
                    {

                    }
                }
             }
            Process[] SignalPipeProcesses = Process.GetProcessesByName("SignalPipe");
            if (SignalPipeProcesses.Length > 0)
            {
                foreach(Process p_sig in SignalPipeProcesses)
                {
                    try
                    {
                        p_sig.Kill();

                    }
                    catch (Exception e)
                    {

                    }
                }
            }
            Process[] JavaProcesses = Process.GetProcessesByName("java");
            if (RtcPipeProcesses.Length != 0)
            {
                foreach (Process p in JavaProcesses)
                {
                    try
                    {
                        string txt = p.StartInfo.Arguments;
                        if (txt.Contains("SecureTunnel.jar"))
                        {
                            p.Kill();
                        }
                    }
                    catch (Exception e)
                    {

                    }
                }
            }
        }
        /// <summary>
        /// Has to run once per start: it builds both Process objects, hooks their events and starts
        /// them. PipeProcess starts first, and _tcpSender is created last.
        /// </summary>
        private void StartThings()
        {   //check for processes running and kill them as we do not support dual clients for now.
            CheckRunning();
            _log.Debug("Starting");
            // From here on an exit of either child triggers its recovery method.
            _recoverPipe = true;
            _log.Debug("CreateLog");
            CreateLogFile();
            // Start the child process.

            var execPath = AppDomain.CurrentDomain.BaseDirectory;
            // Replaced by the bundled java.exe when the legacy flag is set.
            string pipeApp = "SignalPipe.exe";
            //Lets get the credentials from the registry
            RegistryHive hive = RegistryHive.LocalMachine;
            // Console mode reads the credentials from HKCU instead of HKLM.
            if (!service_)
            {
                hive = RegistryHive.CurrentUser;
            }
            // The 32-bit view means that on 64-bit Windows the HKLM read goes to the WOW6432Node
            // branch.
            RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32);
            RegistryKey regKey = baseKey.OpenSubKey("Software\\lannofen");
            // If the subkey is missing, regKey is null and the NullReferenceException branch logs
            // it, leaving _user and _hash null.
            try
            {
                _log.Debug("reading user_id");
                _user = (string)regKey.GetValue("user_id", RegistryValueKind.String);
                _hash = (string)regKey.GetValue("user_pass", RegistryValueKind.String);
            }
            catch (NullReferenceException)
            {
                _log.Error("Registry values not found ");
            }
            catch (Exception)
            {
                _log.Error("Unknown error when querying registry: ");
            }


            // Null parts concatenate as empty strings, so missing credentials give " "; with user
            // "abc" and hash "xyz" this is "abc xyz".
            string userinfo = _user + " " + _hash;
            bool legacy = false;
            try
            {
                // Only a stored value of exactly 1 turns legacy on; a missing value gives 0, and a
                // null key or non-integer value throws, so legacy stays false.
                legacy = 1 == (int)regKey.GetValue("legacy_signalling", 0);
            }
            catch (Exception e)
            {
                // continue, setting no legacy.
                _log.Info("Couldn't find legacy regkey. Continuing without legacy.");
            }
            if (legacy)
            {
                pipeApp = "rt\\bin\\java.exe";
                // In legacy mode the credentials follow the jar argument, e.g. "-jar
                // SecureTunnel.jar abc xyz".
                userinfo = "-jar SecureTunnel.jar " + userinfo;
            }
            // All three streams are redirected, which needs UseShellExecute false;
            // EnableRaisingEvents is required for Exited to fire.
            PipeProcess = new Process
            {
                EnableRaisingEvents = true,
                StartInfo =
                {
                    FileName = pipeApp,
                    Arguments = userinfo,

                    LoadUserProfile = false,
                    WorkingDirectory = execPath,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    ErrorDialog = false,
                    CreateNoWindow = true
                }
            };

            // Unlike userinfo, rtcPipe gets credentials only when both are non-empty, and an empty
            // argument string otherwise.
            string rtcArgs = "";

            if ((!string.IsNullOrEmpty(_user)) && (!string.IsNullOrEmpty(_hash)))
            {
                rtcArgs = _user + " " + _hash;
            }
            if (!Environment.UserInteractive)
            {
            }
            // With spawningSession_ false, rtcPipe runs as a direct child of this service; when
            // true, it is launched into user sessions by startRtcProcess after the pipe starts.
            if (spawningSession_)
            {

            }
            else
            {


                RTCProcess = new Process
                {
                    EnableRaisingEvents = true,
                    StartInfo =
                    {
                        FileName = "rtcPipe.exe",
                        Arguments = rtcArgs,

                        LoadUserProfile = false,
                        WorkingDirectory = execPath,

                        RedirectStandardError = true,
                        RedirectStandardInput = true,
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                        ErrorDialog = false,
                        CreateNoWindow = true
                    }
                };
            }
            // Handlers are attached before Start so no early output or exit is missed;
            // BeginOutputReadLine and BeginErrorReadLine must come after Start.
            _state = ProcessState.Starting;
            PipeProcess.Exited += pipe_process_Exited;
            PipeProcess.OutputDataReceived += output_data_reader;
            PipeProcess.ErrorDataReceived += error_data_reader;


            _log.Debug("Application starting.");
            PipeProcess.Start();
            PipeProcess.BeginOutputReadLine();
            PipeProcess.BeginErrorReadLine();
            _log.Debug("PipeProcess Started.");

            if (spawningSession_)
            {
                //Fork process into session.
                startRtcProcess(rtcArgs, execPath);

            }
            else
            {
                RTCProcess.Exited += RTCProcess_Exited;
                RTCProcess.OutputDataReceived += RTCProcess_OutputDataReceived;
                RTCProcess.ErrorDataReceived += RTCProcess_ErrorDataReceived;
                RTCProcess.Start();
                RTCProcess.BeginOutputReadLine();
                RTCProcess.BeginErrorReadLine();
            }
            _log.Debug("RTCProcess Started.");
            // Created only after both children have been started.
            _tcpSender = new IPCClient.TCPSender { PipeProcess = PipeProcess };

        }
        private void startRtcProcess(string args, string directory)
        {
            var sessionIDs = new List<int>();
            string codeBase = Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(codeBase);
            string path = Uri.UnescapeDataString(uri.Path);
            string pathToExe = Path.GetDirectoryName(path) + @"\rtcPipe.exe";
            var allProcesses = Process.GetProcesses();

            // Collects the distinct session IDs of all running processes, so each session is tried
            // at most once.
            var sessions = allProcesses.Select(process => process.SessionId).ToList();
            var distinctSessions = sessions.Distinct().ToList();
            foreach (var session in distinctSessions)
            {
                if (session == 0)
                {
                    // Session 0 holds services and has no interactive desktop.
                    continue;              // Do not use session 0
                }
                Process explorer;
                try
                {
                    // First throws when the session has no explorer process yet, and that session
                    // is then skipped.
                    explorer = allProcesses.First(k => (k.SessionId == session && k.ProcessName == "explorer"));
                }
                catch (InvalidOperationException)
                {
                    // Rdp connection likely has not finished starting to connect.

                    continue;

                }
                int PID = explorer.Id;
                if (PID > 0)  // Check if it has explorer running or loading.
                {
                    // Gives RtcPipeManager the pipe process before the launch.
                    RtcPipeManager.Process1 = PipeProcess;
                    RtcPipeManager.LaunchAsCurrentUserRedirect(pathToExe + " " + args, session);
                    // Looks up any process named rtcPipe; it is not tied to the session just
                    // launched.
                    var rtcProcess = Process.GetProcessesByName("rtcPipe").FirstOrDefault();
                    if (rtcProcess == null)
                    {
                        continue;
                    }
                    if (rtcProcess.ProcessName != "rtcPipe")
                    {
                        continue;
                    }
                }
            }
        }

        
        /// <summary>
        /// Parses one JSON line from rtcPipe and routes it by ipc_type. Invalid JSON throws
        /// JsonReaderException, which the caller logs; a line starting with "[" also fails, since
        /// JObject.Parse accepts only objects. Lines without ipc_type are relayed to the pipe
        /// unchanged.
        /// </summary>
        private void ProcessRTCJsonOutputOriginal(string line)
        {
            JObject jObject = JObject.Parse(line);
            // Process signaling message
            if (!jObject.ContainsKey("ipc_type"))
            {
                _log.Debug("no ipc_type in message relaying JVP->RTC:" + line);
                PipeProcess.StandardInput.WriteLine(line);
                return;
            }
            // Signalling goes to the pipe verbatim, Controller is dropped, Monitoring goes out
            // over UDP, Stats is only logged, and any other value falls through with no action.
            switch ((MessageType)(int)jObject["ipc_type"])
            {
                case MessageType.Signalling:
                    _log.Debug("signalling message received, relaying JVP->RTC:" + line);
                    PipeProcess.StandardInput.WriteLine(line);
                    break;
                case MessageType.Controller:
                    break;
                // Process monitoring message
                case MessageType.Monitoring:
                    // Without a peerJid the original line is sent unchanged; otherwise remote_jid
                    // is added and the object re-serialized.
                    if (string.IsNullOrEmpty(peerJid))
                    {
                        // Send message to UDP
                        IPCClient.UDPSender.SendMessage(line);
                        _log.Debug("no peerJid, not able to  :" + line);
                    }
                    else
                    {
                        // Add remote jid information
                        jObject["remote_jid"] = peerJid;
                        // JObject.ToString() produces indented, multi-line JSON, so the text sent
                        // differs in layout from the incoming line.
                        string text = jObject.ToString();

                        // Send message to UDP
                        IPCClient.UDPSender.SendMessage(text);


                        // A TCP notification is sent only for the socket connected or closed
                        // events that carry remote_ip, and only when running as a service; the
                        // event code is narrowed to short.
                        if (jObject.ContainsKey("remote_ip") && jObject.ContainsKey("event"))
                        {
                            var code = jObject["event"];
                            if (((int)code == (int)MonitoringEvent.RemoteDesktopSocketConnected) ||
                                ((int)code == (int)MonitoringEvent.RemoteDesktopSocketClosed))
                            {
                                string str = (string)jObject["remote_ip"];
                                if (str != null)
                                {
                                    if (service_)
                                    {
                                        _tcpSender.SendNotifTvnServer((short)code, str);
                                    }
                                }
                            }
                        }
                    }
                    break;
                // remote_jid is added here, but the object is only logged, not forwarded.
                case MessageType.Stats:
                    // Add remote jid info
                    jObject["remote_jid"] = peerJid;
                    _log.Debug("received stats: ");
                    _log.Debug(jObject.ToString());
                    break;
            }
        }

        /// <summary>
        /// Null Data marks the end of the stream. Lines starting with "{" or "[" are parsed as
        /// JSON; anything else, e.g. "hello", is relayed to the pipe's stdin as is.
        /// </summary>
        private void RTCProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data == null) { return; };
            if (e.Data.StartsWith("{") || (e.Data.StartsWith("[")))
            {
                try
                {
                    ProcessRTCJsonOutputOriginal(e.Data);
                }
                catch (JsonReaderException exception)
                {
                    _log.Warn("Could not parse RTC output " + e.Data + " due to " + exception.Message);
                }
            }
            else
            {
                _log.Debug("relaying RTC->JVP:" + e.Data);
                PipeProcess.StandardInput.WriteLine(e.Data);
            }
        }
        /// <summary>
        /// Lines starting with one of the listed source-file prefixes are dropped without logging;
        /// all other stderr lines are logged as warnings.
        /// </summary>
        private void RTCProcess_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data == null) { return; }
            String line = e.Data;

            if (line.StartsWith("(port.cc")
                || line.StartsWith("(stunport.cc")
                || line.StartsWith("(turnport.cc")
                || line.StartsWith("(turn_port.cc")
                || line.StartsWith("(basic_port_all")
                || line.StartsWith("(connection.cc")
                || line.StartsWith("(stun_port.cc")
                || line.StartsWith("(p2p_transport")
                    )
            {
                return;
            }
            _log.Warn("error data from RTC:" + line);

        }

        /// <summary>
        /// RTCProcessSendClose unhooks this handler before asking rtcPipe to exit, so only other
        /// exits reach here. The async reads are cancelled before a restart, which begins new
        /// reads.
        /// </summary>
        private void RTCProcess_Exited(object sender, EventArgs e)
        {
            try
            {
                _log.Info("rtc program closed. Stopping read of streams.");
                RTCProcess.CancelOutputRead();
                RTCProcess.CancelErrorRead();
                _log.Info("rtc output closed. Stream read stopped.");
            }
            catch (Exception exception)
            {
                _log.Error("Error closing streams: " + exception.Message);
            }
            if (_recoverPipe)
                RTCProcessRecovery();
        }


        /// <summary>
        /// Makes sure the folder under the common application data directory exists;
        /// CreateDirectory does nothing if it is already there.
        /// </summary>
        private void CreateLogFile()
        {

            string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string dirpath = path + @"\RemoteToPc";
            Directory.CreateDirectory(dirpath);

        }

        /// <summary>
        /// PipeProcessSendClose unhooks this handler first, so a requested exit never triggers the
        /// restart.
        /// </summary>
        private void pipe_process_Exited(object sender, EventArgs e)
        {
            try
            {
                _log.Info("pipe program closed. Stopping read of streams.");
                PipeProcess.CancelOutputRead();
                PipeProcess.CancelErrorRead();
                _log.Info("pipe output closed. Stream read stopped.");
            }
            catch (Exception exception)
            {
                _log.Error("Error closing streams: " + exception.Message);
            }
            if (_recoverPipe)
                PipeProcessRecovery();
        }


        /// <summary>
        /// Lines containing "will reconnect in" are never passed on; one ending in "in 0" is still
        /// logged once at debug, while e.g. "will reconnect in 5" is dropped silently.
        /// </summary>
        private void output_data_reader(object sender,
            DataReceivedEventArgs output)
        {
            // Check exception
            if (output.Data == null)
            {
                return;
            }

            // Check message
            String line = output.Data;

            if (line.Contains("will reconnect in 0"))
            {
                _log.Debug(line);
            }

            if (line.Contains("will reconnect in"))
            {
                //dont process connection refused message
            } else
            {
                _log.Debug(line);
                ProcessOutput(line);
            }
        }

        /// <summary>
        /// Stderr from the pipe is only logged, never parsed.
        /// </summary>
        private void error_data_reader(object sender,
            DataReceivedEventArgs output)
        {
            // Check exception
            if (output.Data == null)
            {
                return;
            }

            // Check message
            _log.Error("ERRORLOG: " + output.Data);
        }

        /// <summary>
        /// Lines starting with "{" or "[" are relayed to rtcPipe. Other lines are matched against
        /// status phrases in order, and the first match wins; e.g. a line containing both "Logging
        /// in" and "Logged in as" sets XmppConnecting. A permission_error line also goes on into
        /// that chain.
        /// </summary>
        private void ProcessOutput(String line)
        {
            if (line.Length == 0) { return; }
            if ((line.StartsWith("{")) || line.StartsWith("["))
            {
                _log.Debug("relaying JVP->RTC:" + line);

                if (spawningSession_)
                {
                    RtcPipeManager.WriteInput(line);
                }
                else
                {
                    RTCProcess.StandardInput.WriteLine(line);
                }

            }
            else
            {
                if (line.StartsWith("permission_error"))
                {
                    // The split is used only to count words for the remote_jid check below.
                    string[] iqMsg = line.Split(' ');
                    _log.Warn("Permission error: Roster not allowed: " + line);
                    JObject rosterErrorMsg = new JObject
                    {
                        ["ipc_type"] = (int)MessageType.Monitoring,
                        ["event"] = (int)MonitoringEvent.XXXRTDevDebug,
                        ["message"] = line,
                    };
                    // remote_jid is added only when the line has at least three space-separated
                    // words.
                    if (iqMsg.Length > 2)
                    {
                        char senderid = line[3];
                        rosterErrorMsg["remote_jid"] = (ushort)senderid;
                    }
                    string text = rosterErrorMsg.ToString();
                    IPCClient.UDPSender.SendMessage(text);
                }


                //peer jid
                if (line.StartsWith("peerJid"))
                {
                    // Takes the second word and cuts it at '@', e.g. "peerJid abc@host/x" gives
                    // "abc"; with fewer than two words the method returns, and an empty part keeps
                    // the previous value.
                    string[] txtWords = line.Split(' ');
                    if (txtWords.Length < 2)
                    {
                        return;
                    }
                    string peerRaw = txtWords[1];
                    string peer = peerRaw.Split('@')[0];
                    if (!string.IsNullOrEmpty(peer))
                    {
                        peerJid = peer;
                        if (spawningSession_)
                        {
                            RtcPipeManager.jid = peer;
                        }
                    }

                }
                else if (line.Contains("Logging in"))
                {

                    _log.Info("State changed from " + _state.ToString() + " to: ");
                    _state = ProcessState.XmppConnecting;
                    _log.Info(_state);
                }
                else if (line.Contains("Logged in as"))
                {
                    _log.Info("State changed from " + _state.ToString() + " to: ");
                    _state = ProcessState.XmppConnected;
                    _log.Info(_state);
                }
                else if (line.Contains("IncomingTunnel from"))
                {
                    _log.Info("State changed from " + _state.ToString() + " to: ");
                    _state = ProcessState.PipeConnecting;
                    _log.Info(_state);
                }
                else if (line.Contains("connect succeeded"))
                {
                    _log.Info("State changed from " + _state.ToString() + " to: ");
                    _state = ProcessState.PipeConnected;
                    _log.Info(_state);
                }
                else if ((line.Contains("terminating pipe")) || (line.Contains("Tunnel closed")))
                {
                    _log.Info("State changed from " + _state.ToString() + " to: ");
                    _state = ProcessState.PipeClosed;
                    _log.Info(_state);
                }
                else if (line.Contains("Logged out"))
                {
                    _log.Info("State changed from " + _state.ToString() + " to: ");
                    _state = ProcessState.XmppClosed;
                    _log.Info(_state);
                }
                else if (line.Contains("XMPP stream error"))
                {
                    _log.Info("State changed from " + _state.ToString() + " to: ");
                    _state = ProcessState.Error;
                    _log.Info(_state);
                }
                else if (line.Contains("talk_base::Win32Socket::OnDnsNotify: (0.0.0.0, 0)"))
                {
                    _log.Info("State changed from " + _state.ToString() + " to: ");
                    _state = ProcessState.Error;
                    _log.Info(_state);
                }
                else
                {
                    // Reached only when no status phrase matched; one line can count both as a
                    // securexmpp line and as a chat message.
                    if (line.Contains("securexmpp"))
                    {
                        ProcessSecureXmpp(line);
                    }
                    if (line.Contains("chat_message:"))
                    {
                        // Chat lines tagged [Error] are not forwarded.
                        if (!line.Contains("[Error]"))
                        {
                            //only output regular chats for now.
                            ProcessChatMessage(line);
                        }

                    }
                }
            }

        }

        /// <summary>
        /// Send failures are logged and not rethrown, so the output handler keeps running.
        /// </summary>
        private void ProcessChatMessage(String line)
        {
            try
            {
                _tcpSender.SendChatMessage(line);
            }
            catch (Exception e)
            {
                _log.Error("Error sending chat to server: " + e.Message);
            }
        }
        /// <summary>
        /// Acts only when the second space-separated word is "sock_close", e.g. "securexmpp
        /// sock_close ..."; all other lines are ignored.
        /// </summary>
        private void ProcessSecureXmpp(String line)
        {
            //will log or process secure xmpp protocol related messages;
            String[] split = line.Split(' ');

            if (split.Length > 1)
            {
                if (split[1] == "sock_close")
                {
                    EventLog.WriteEntry("Pipe disconnected from server. Attempting to reconnect.",
                        EventLogEntryType.Information);
                }


            }
        }


        /// <summary>
        /// Restarts the same Process object, so the new child gets the same StartInfo, including
        /// credentials, and keeps the attached handlers; the async reads have to be started again.
        /// </summary>
        private void PipeProcessRecovery()
        {
            EventLog.WriteEntry("Pipe process was dead. Starting pipe_process.", EventLogEntryType.Warning);
            _log.Warn("PipeProcess was dead. Restarting.");
            _state = ProcessState.Starting;
            PipeProcess.Start();
            PipeProcess.BeginOutputReadLine();
            PipeProcess.BeginErrorReadLine();
            _log.Info("PipeProcess is alive.");


        }


        /// <summary>
        /// Restarts rtcPipe the same way, reusing its StartInfo and handlers and resetting _state
        /// to Starting.
        /// </summary>
        private void RTCProcessRecovery()
        {
            EventLog.WriteEntry("Pipe process was dead. Starting pipe_process.", EventLogEntryType.Warning);
            _log.Warn("PipeProcess was dead. Restarting.");
            _state = ProcessState.Starting;
            RTCProcess.Start();
            RTCProcess.BeginOutputReadLine();
            RTCProcess.BeginErrorReadLine();
            _log.Info("PipeProcess is alive.");


        }

        /// <summary>
        /// Unhooks Exited before sending "exit" so the requested exit is not treated as a crash. It
        /// then sends an empty line and closes stdin, which gives the child end of input; a write
        /// failure is logged, not thrown.
        /// </summary>
        private void PipeProcessSendClose()
        {
            try
            {
                PipeProcess.Exited -= pipe_process_Exited;
                PipeProcess.StandardInput.WriteLine("exit");
                PipeProcess.StandardInput.Flush();
                PipeProcess.StandardInput.WriteLine("");
                PipeProcess.StandardInput.Flush();
                PipeProcess.StandardInput.Close();
            }

            catch (Exception e)
            {
                _log.Warn("Could not write to input of pipe.exe due to " + e.Message);
            }

            _log.Info("Sent close command PipeProcess.");
        }

        /// <summary>
        /// Sends a session_change line followed by an empty line, either through RtcPipeManager or
        /// straight to rtcPipe's stdin; any write failure, such as a child that is gone, is only
        /// logged.
        /// </summary>
        public void SendSessionChange(int reason, int sessionId)
        {
            try
            {
                if (spawningSession_)
                {
                    RtcPipeManager.WriteInput("session_change " + reason.ToString() + " " + sessionId.ToString());
                    RtcPipeManager.WriteInput("");
                }
                else
                {
                    RTCProcess.StandardInput.WriteLine("session_change " + reason.ToString() + " " + sessionId.ToString());
                    RTCProcess.StandardInput.Flush();
                    RTCProcess.StandardInput.WriteLine("");
                }
            }
            catch(Exception e)
            {
                _log.Warn("Could not write to input of rtcpipe.exe due to " + e.Message);

            }

            _log.Info("Sent close command RTCProcess.");
        }
        /// <summary>
        /// In spawning mode the exit command goes through RtcPipeManager and there is no local
        /// Exited handler to unhook.
        /// </summary>
        private void RTCProcessSendClose()
        {
            try
            {
                if (spawningSession_)
                {
                    RtcPipeManager.WriteInput("exit");
                    RtcPipeManager.WriteInput("");
                }
                else
                {
                    RTCProcess.Exited -= RTCProcess_Exited;
                    RTCProcess.StandardInput.WriteLine("exit");
                    RTCProcess.StandardInput.Flush();
                    RTCProcess.StandardInput.WriteLine("");
                    RTCProcess.StandardInput.Flush();
                    RTCProcess.StandardInput.Close();
                }
            }
            catch(Exception e)
            {
                _log.Warn("Could not write to input of rtcpipe.exe due to " + e.Message);

            }

            _log.Info("Sent close command RTCProcess.");
        }

        /// <summary>
        /// The order matters: recovery is switched off before anything exits, and only then are
        /// both close requests sent on parallel tasks. Each task gets up to 2 s (waited in turn)
        /// and each process up to 4 s before a kill, so the worst case is about 12 s.
        /// </summary>
        private void CleanupFunction()
        {


            // State should be ready to gracefully close.
            _recoverPipe = false;
            _state = ProcessState.Closing;
            _log.Info("Cleaning up.");

            // Make sure we are closed on purpose by the client user and not by rtc

            Task closepipe = Task.Factory.StartNew(this.PipeProcessSendClose);
            Task closertc = Task.Factory.StartNew(this.RTCProcessSendClose);

            try
            {
                // A timed-out Wait returns false but leaves the task running; the exit wait below
                // still applies.
                if (!(closepipe.Wait(2000))) { _log.Info("PipeProcess close timeout");}
                if (!(closertc.Wait(2000))) { _log.Info("RTCProcess close timeout"); }

            }
            catch(Exception e)
            { _log.Warn("During sending close message: " + e.Message); }
            //close by process.close is fallback. 
            try
            {
                // SystemException also covers InvalidOperationException for a process that never
                // started and NullReferenceException for an unassigned field, so cleanup always
                // reaches the end.
                PipeProcess.WaitForExit(4000);
                if (!PipeProcess.HasExited)
                {
                    PipeProcess.Kill();
                }
            }catch(SystemException e) {; }
            try
            {
                RTCProcess.WaitForExit(4000);
                if (!RTCProcess.HasExited)
                {
                    RTCProcess.Kill();
                }
            }
            catch(SystemException e) { ; }

            _log.Info("Cleanup complete");
            _state = ProcessState.Closed;
            
        }

        /// <summary>
        /// Cleanup runs first so the children are stopped before the event log entry and
        /// Application.Exit, which closes any Windows Forms message loops.
        /// </summary>
        protected override void OnStop()
        {
            _log.Info("Calling OnStop");
            CleanupFunction();
            EventLog.WriteEntry("LannoFen service stopped.", EventLogEntryType.Information);
            Application.Exit();
            base.OnStop();
        }

        /// <summary>
        /// ServiceBase.Stop leads to OnStop, so a system shutdown goes through the same cleanup.
        /// </summary>
        protected override void OnShutdown()
        {
            _log.Info("Calling OnShutdown");
            Stop();
            base.OnShutdown();
        }

        /// <summary>
        /// Writes at Warn level so the dump appears even with debug logging off; an exception, for
        /// example when PipeProcess is not yet set, is logged instead of thrown.
        /// </summary>
        private void StateDump()
        {
            if (_log == null)
                return;
            _log.Warn("***StateDump***");
            try
            {
                
            _log.Warn("State of pipe is: " + _state.ToString());
            _log.Warn("RecoverPipe? " + _recoverPipe.ToString());
            _log.Warn("has exited: " + PipeProcess.HasExited.ToString());
            _log.Warn("handle: " + PipeProcess.Handle.ToString());
            _log.Warn("PID : " + PipeProcess.Id.ToString());
            } catch (Exception e)
            {
                _log.Warn("Exception in writing: " + e.Message);
                _log.Warn("Exception in writing: " + e.Source);
            }
        }
        /// <summary>
        /// Only code 132 is acted on; other custom codes just go to the base class.
        /// </summary>
        protected override void OnCustomCommand(int command)
        {
            base.OnCustomCommand(command);
            switch (command)
            {
                case (int)SimpleServiceCommands.StateDumpCommand:
                    StateDump();
                    break;
            }
        }

        /// <summary>
        /// Runs the service lifecycle from a console: args[0] should be "console" to use HKCU and
        /// the console logger. It blocks until Enter is pressed, and OnStart returns before the
        /// children have started.
        /// </summary>
        internal void StartConsole(string[] args)
        {
            this.OnStart(args);
            Console.ReadLine();
            this.OnStop();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// CanHandlePowerEvent and CanHandleSessionChangeEvent must be true, or OnPowerEvent and
        /// OnSessionChange are never called.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "DRASANORSecureTunnel";
            this.CanHandlePowerEvent = true;
            this.CanHandleSessionChangeEvent = true;
        }

        #region properties

        /// <summary>
        /// Chooses between starting rtcPipe as a direct child (false) and launching it into user
        /// sessions through RtcPipeManager (true).
        /// </summary>
        private bool spawningSession_ = false;
        /// <summary>
        /// False in console mode; it decides the registry hive and whether monitoring events are
        /// forwarded over TCP.
        /// </summary>
        private bool service_ = true;
        /// <summary>
        /// Empty until a "peerJid" line arrives from the pipe; while empty, monitoring messages are
        /// sent without remote_jid.
        /// </summary>
        private string peerJid = "";
        /// <summary>
        /// Read from the registry value user_id and passed on the command line of both children,
        /// together with _hash.
        /// </summary>
        private string _user;
        private string _hash;

        private IPCClient.TCPSender _tcpSender;
        private System.ComponentModel.IContainer components = null;

        #endregion properties
    }
}
