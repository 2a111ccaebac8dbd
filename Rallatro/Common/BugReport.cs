/*
 * Collects a diagnostic report about the running application and its machine, and posts it to a
 * report server as a multipart form. The constructor gathers everything at once: the timestamp, a
 * cached processor description, system text (memory, uptime, IP addresses, COM ports, drives,
 * environment), loaded assemblies, the WMI process list and optional open-forms text from a
 * virtual hook. The caller then fills the public user fields, may add an attachment, and calls
 * SendReport. SendReport assembles the body into one byte array and writes it either synchronously
 * or through the asynchronous request-stream callback. Both paths end in SendReportFinished,
 * carrying null or the exception, and GetTextForSave renders the same data as plain text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;


namespace Rallatro.Common
{
	/// <summary>
	/// Класс представлет описание ошибки (отчет) об ошибке в программном обеспечении.
	/// </summary>
	public class BugReport : IDisposable
	{
		/// <summary>
		/// Представляет прототип метода обработчика окончания отправки отчета.
		/// </summary>
		/// <param name="exc"> Возникшее во время передачи отчета сообщение (если отчет отправить не удалось).</param>
		public delegate void SendReportFinishedHandler(Exception exc);
		/// <summary>
		/// Событие окончания передачи отчета (вызывается после проверки факта успешной передачи отчета).
		/// </summary>
		public event SendReportFinishedHandler SendReportFinished;

		#region Contact Information
		/// <summary>
		/// Информация к какому устройству (прибору/счетчику) относится собщение.
		/// </summary>
		public static string ContactInfo = null;
		/// <summary>
		/// Информация об оборудовании.
		/// </summary>
		static string HardwareInfo = string.Empty;
		/// <summary>
		/// Информация об регистрации на сервере конфигурации.
		/// </summary>
		public static string RegistrationInfo = "<нет подключения к серверу>";
		#endregion

		#region Properties
		/// <summary>
		/// Возвращает и задает признак использования системных настроек прокси.
		/// </summary>
		public static bool ProxyUseDefault = true;
		/// <summary>
		/// Возвращает и задает признак использования прокси без авторизации для локальных имен машин
		/// </summary>
		public static bool ProxyBypassOnLocal = true;
		/// <summary>
		/// Возвращает и задает адрес прокси.
		/// </summary>
		public static string ProxyAddress = null;
		/// <summary>
		/// Возвращает или задает параметры авторизации на прокси сервере. Строка содержит символы табуяции в роли разделителей (пример: "NTLM", или "Basic", используемый метод Basic, имя пользователя прокси, пароль).
		/// </summary>
		public static string ProxyCredentials = null;
		#endregion

		#region Constants
		/// <summary>
		/// Form endpoint that SendReport posts every report to; only the proxy settings can be
		/// changed at run time, not this address.
		/// </summary>
		private const string REPORT_ADDRESS = @"http://bugreports.example/bugreport.aspx";
		#endregion

		#region Private Members
		/// <summary>
		/// Report creation time with the standard time zone name; set first in the constructor
		/// because GetSystemInfo copies it into its text.
		/// </summary>
		private string dateTime = null;
		private string details = null;
		/// <summary>
		/// Set once by the constructor and appended by GetDetailsInfo after the message and
		/// details.
		/// </summary>
		private string systemInfo = null;
		private string attachmentFileName = null;
		/// <summary>
		/// Set together with attachmentFileName by SetAttachment; when non-null, SendReport adds an
		/// "attachment" part after the screenshot.
		/// </summary>
		private byte[] attachmentContent = null;
		/// <summary>
		/// Kept after SendReport so that CancelSending can abort it; a later SendReport replaces
		/// it.
		/// </summary>
		private HttpWebRequest webRequest = null;
		/// <summary>
		/// Per-process caches filled lazily by GetApplicationTitle and GetApplicationVersion; null
		/// means the value has not been computed yet.
		/// </summary>
		private static string staticAppTitle = null;
		private static string staticAppVersion = null;
		/// <summary>
		/// Изображение на которое похоже окно приложений на момент формирования сообщения.
		/// </summary>
		public byte[] Screenshot = null;
		/// <summary>
		/// Сообщение о ошибке
		/// </summary>
		public string Message = null;
		/// <summary>
		/// Действия пользователя
		/// </summary>
		public string UserDescription = null;
		/// <summary>
		/// почтовый адрес пользователя
		/// </summary>
		public string UserEmail = null;
		#endregion

		/// <summary>
		/// Values match the wProcessorArchitecture codes returned by GetNativeSystemInfo; ToString
		/// prints any other code as its plain number.
		/// </summary>
		enum PROCESSOR_ARCHITECTURE
		{
			x86 = 0,
			x64 = 9,
			IA64 = 6
		}

        /// <summary>
        /// Managed mirror of the native SYSTEM_INFO layout, filled in place by reference; field
        /// order and sizes must stay as they are. Only wProcessorArchitecture is read.
        /// </summary>
        private struct SYSTEM_INFO
        {
            public ushort wProcessorArchitecture;
            public ushort wReserved;
            public uint dwPageSize;
            public IntPtr lpMinimumApplicationAddress;
            public IntPtr lpMaximumApplicationAddress;
            public UIntPtr dwActiveProcessorMask;
            public uint dwNumberOfProcessors;
            public uint dwProcessorType;
            public uint dwAllocationGranularity;
            public ushort wProcessorLevel;
            public ushort wProcessorRevision;
        }

		/// <summary>
		/// The native variant reports the real machine architecture even when called from a 32-bit
		/// process under WOW64.
		/// </summary>
		[DllImport("kernel32.dll")]
		static extern void GetNativeSystemInfo(ref SYSTEM_INFO lpSystemInfo);

        /// <summary>
        /// Declared as a class so the marshaller passes it by pointer and, with [In, Out], copies
        /// the results back.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class MEMORYSTATUSEX
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;

            public MEMORYSTATUSEX()
            {
                // GlobalMemoryStatusEx requires dwLength to hold the structure size before the
                // call, so every new instance sets it here.
                this.dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX));
            }
        }

		[return: MarshalAs(UnmanagedType.Bool)]
		[DllImport("kernel32.dll", SetLastError = true)]
		static extern bool GlobalMemoryStatusEx([In, Out] MEMORYSTATUSEX buffer);

		[DllImport("kernel32.dll")]
		static extern uint GetTickCount();
		/// <summary>
		/// Used only on Windows 6.0 and later; the 32-bit GetTickCount wraps to zero after about
		/// 49.7 days.
		/// </summary>
		[DllImport("kernel32.dll")]
		static extern ulong GetTickCount64();

		/// <summary>
		/// Sorted assembly lines built once by the constructor; sent as the "assemblies" part and
		/// included in GetTextForSave.
		/// </summary>
		public string AssembliesInfo
		{
			get;
			private set;
		}

		/// <summary>
		/// Stores references to both values without copying them; the name goes unescaped into the
		/// part header's filename. Call this before SendReport for the attachment to be included.
		/// </summary>
		public void SetAttachment(byte[] attachmentContent, string attachmentFileName)
		{
			this.attachmentContent = attachmentContent;
			this.attachmentFileName = attachmentFileName;
		}

		public BugReport(string message, string details)
			: this(message, details, null)
		{
		}

		/// <summary>
		/// Sent as the isAutoGenerated field; it becomes false only when the constructor receives a
		/// non-null screenshot.
		/// </summary>
		bool isAutoGenerated = true;
		public BugReport(string message, string details, byte[] screenshot)
		{
			try
			{	// current local time
				// If formatting fails, dateTime stays null and the report shows an empty creation
				// time.
				dateTime = string.Format("{0} ({1})", DateTime.Now, TimeZone.CurrentTimeZone.StandardName);
			}
			catch { }

			// Системная информация о компьютере
			try
			{
				// The processor description is static and computed once per process; an empty
				// result is retried by the next report. It must be ready before GetSystemInfo,
				// which embeds it.
				if (string.IsNullOrEmpty(HardwareInfo))
					HardwareInfo = GetSystemHardwareInfo();
			}
			catch
			{
			}
			// Every snapshot is taken now, during construction, so the report reflects the moment
			// of the error rather than the moment of sending.
			systemInfo = GetSystemInfo();
			AssembliesInfo = GetAssembliesInformation();
			ProcessesInfo = GetProcessesInfo();
			// This is a virtual call from the base constructor, so an override runs before the
			// derived constructor's body and must not depend on fields that body sets.
			OpenedFormsInfo = GetOpenedFormsInfo();

			try
			{
				// A null or empty message leaves Message null; otherwise line endings are
				// normalized so that a bare LF becomes the platform newline.
				if (!string.IsNullOrEmpty(message))
					this.Message = NormalizeNewLines(message);
			}
			catch
			{
				// If normalization throws, the raw text is kept rather than lost.
				this.Message = message;
			}
			try
			{
				if (!string.IsNullOrEmpty(details))
					this.details = NormalizeNewLines(details);
			}
			catch
			{
				this.details = details;
			}

			// картинка приложения 
			this.Screenshot = screenshot;
			// Any screenshot marks the report as created by the user rather than automatically.
			if (this.Screenshot != null )
				isAutoGenerated = false;
		}

		internal string ProcessesInfo
		{
			get;
			private set;
		}

		internal string OpenedFormsInfo
		{
			get;
			private set;
		}

		/// <summary>
		/// One WMI Win32_Process row converted to typed values, so the list can be sorted and
		/// formatted afterwards.
		/// </summary>
		class ProcessInfo
		{
			public uint ProcessId;
			public string Name;
			public string UserName;
			public DateTime CreateTime;
			public string CommandLine;
			// имеет смысл только в 64-битном процессе
			public ulong MemoryUsage;

			public ulong WorkingSetSize;
			public ulong PeakWorkingSet;
		}

		string WmiGetUserName(ManagementObject wmiObject)
		{
			try
			{
				string[] argList = new string[] { string.Empty, string.Empty };
				wmiObject.InvokeMethod("GetOwner", argList);
				if (argList[0] != null && argList[1] != null)
					return argList[1] + "\\" + argList[0];
				return "";
			}
			catch
			{
				return "";
			}
		}

		private string GetProcessesInfo()
		{
			try
			{
				var processes = new List<ProcessInfo>();

				var query = new ObjectQuery("SELECT * FROM Win32_Process");
				using (var searcher = new ManagementObjectSearcher(query))
				using (ManagementObjectCollection results = searcher.Get())
				{
					foreach (ManagementObject process in results)
					using (process)
					{
						// The System Idle Process has id 0 and is skipped.
						uint pid = (uint)process["ProcessId"];
						if (pid == 0)
							continue;

						var info = new ProcessInfo();
						info.ProcessId = pid;
						info.Name = (string)process["Name"];
						info.UserName = WmiGetUserName(process);
						// A missing or differently shaped date becomes DateTime.MinValue inside
						// ParseCIMDateTime; a parse exception there ends the whole listing in the
						// catch below.
						info.CreateTime = ParseCIMDateTime((string)process["CreationDate"]);
						info.CommandLine = (string)process["CommandLine"];

						// PrivatePageCount and WorkingSetSize arrive in bytes and are converted to
						// kilobytes through float; for example, 2097152 bytes gives 2048. Because
						// float keeps only about seven significant digits, large values are
						// rounded.
						info.MemoryUsage = (ulong)((float)(ulong)process["PrivatePageCount"] / 1024f);
						info.WorkingSetSize = (ulong)((float)(ulong)process["WorkingSetSize"] / 1024f);
						// Taken as is, without the division by 1024 applied to the two values
						// above.
						info.PeakWorkingSet = (uint)process["PeakWorkingSetSize"];

						processes.Add(info);
					}
				}


				var result = new StringBuilder();
				// Sorted by process name; each line reads
				// Name|Pid|User|Start|CommandLine|Private|WorkingSet|Peak, with the three memory
				// columns suffixed by KB.
				foreach (ProcessInfo process in processes.OrderBy(p => p.Name))
				{
					if (result.Length != 0)
						result.AppendLine();
					result.AppendFormat("{0}|{1}|{2}|{3}|{4}|{5} КБ|{6} КБ|{7} КБ",
						process.Name,
						process.ProcessId,
						process.UserName,
						process.CreateTime,
						process.CommandLine,
						process.MemoryUsage,
						process.WorkingSetSize,	// деприкейтед для 32 битных процессов
						process.PeakWorkingSet);
				}
				return result.ToString();
			}
			catch(Exception exc)
			{
				// Any failure, such as WMI being unavailable, replaces the whole list with an
				// error text, so ProcessesInfo is never null and its part is always sent.
				return "Не удалось получить список процессов.\r\n" + exc.ToString();
			}
		}

		/// <summary>
		/// Hook for derived classes; returning null omits the open-forms part from both the form
		/// and the saved text.
		/// </summary>
		protected virtual string GetOpenedFormsInfo()
		{
			return null;
		}

		/// <summary>
		/// Отправка отчета на сервер RALLATRO.
		/// </summary>
		public void SendReport(bool synchronously)
		{
			// Create the web request
			webRequest = WebRequest.Create(REPORT_ADDRESS) as HttpWebRequest;
			// Set type to POST
			webRequest.ServicePoint.Expect100Continue = false;
			// The process's default credentials are offered to the report server, and with
			// Expect100Continue off the body follows the headers without waiting for a 100
			// response.
			webRequest.Credentials = CredentialCache.DefaultCredentials;
			webRequest.Method = "POST";
			// While ProxyUseDefault is set, the system proxy stays in effect; otherwise an
			// explicit address is used, or no proxy at all when the address is empty.
			if (!ProxyUseDefault)
			{
				if (!string.IsNullOrEmpty(ProxyAddress))
				{
					webRequest.Proxy = new WebProxy(ProxyAddress, ProxyBypassOnLocal);

					if (!string.IsNullOrEmpty(ProxyCredentials))
					{
						// The value is tab-separated. "NTLM" uses the current Windows credentials,
						// while "Basic" needs exactly three parts (method, user, password). Any
						// other form leaves the proxy without credentials.
						var parts = ProxyCredentials.Split('\t');
						if (parts.Length > 0)
						{
							if (parts[0] == "NTLM")
								webRequest.Proxy.Credentials = CredentialCache.DefaultCredentials;
							else if (parts[0] == "Basic" && parts.Length == 3)
							{
								var userInfo = new NetworkCredential(parts[1], parts[2]);
								webRequest.Proxy.Credentials = userInfo;
							}
						}
					}
				}
				else
					webRequest.Proxy = null; // отключить прокси

			}


			// The timestamp makes boundaries differ between reports; hh is the 12-hour clock, so
			// two reports made exactly twelve hours apart share a boundary.
			string boundary = "-------------------------RALLATRO_BUGREPORT_" + DateTime.Now.ToString("yyyyMMddhhmmss");
			webRequest.ContentType = "multipart/form-data; boundary=\"" + boundary + "\"";

			// пример:
			//-------------------------196166754916142
			//Content-Disposition: form-data; name="message"
			//
			//В процессе выполнения программы возникла ошибка.
			//-------------------------196166754916142
			//Content-Disposition: form-data; name="details"
			//
			//System.ArgumentNullException: Argument cannot be null.
			//Parameter name: stream
			//   at System.Diagnostics.Trace.WriteLine(String message, String category)
			//   at System.Diagnostics.Trace.WriteLine(String message)
			//   at DevExpress.XtraReports.Parameters.FilteringItem.Finalize()
			//System.ExecutionEngineException: Exception of type 'System.ExecutionEngineException' was thrown.
			//   at DevExpress.XtraSchedule.Parameters.RecurrentEventSequenceParameters.Finalize()
			//-------------------------196166754916142
			//Content-Disposition: form-data; name="screenshot"; filename="screenshot.jpg"
			//Content-Type: image/jpeg
			//
			//.............Screenshot binary...............
			//-------------------------196166754916142--


			StringBuilder buffer = new StringBuilder();
			// Each text part is a boundary line, its Content-Disposition header, then the blank
			// line supplied by the leading \r\n, then the HTML-encoded value; a null value encodes
			// to an empty line.
			buffer.AppendLine("--" + boundary);
			buffer.AppendLine("Content-Disposition: form-data; name=\"applicationTitle\"");
			buffer.AppendLine("\r\n" + WebUtility.HtmlEncode(GetApplicationTitle()));

			buffer.AppendLine("--" + boundary);
			buffer.AppendLine("Content-Disposition: form-data; name=\"applicationVersion\"");
			buffer.AppendLine("\r\n" + WebUtility.HtmlEncode(GetApplicationVersion()));

			buffer.AppendLine("--" + boundary);
			buffer.AppendLine("Content-Disposition: form-data; name=\"isAutoGenerated\"");
			// The flag is written through ToString, as True or False.
			buffer.AppendLine("\r\n" + isAutoGenerated);

			// Setting RegistrationInfo to null drops this part; by default the part carries the
			// not-connected text.
			if (RegistrationInfo != null)
			{
				buffer.AppendLine("--" + boundary);
				buffer.AppendLine("Content-Disposition: form-data; name=\"registration\"");
				buffer.AppendLine("\r\n" + WebUtility.HtmlEncode(RegistrationInfo));
			}

			buffer.AppendLine("--" + boundary);
			buffer.AppendLine("Content-Disposition: form-data; name=\"userdescription\"");
			buffer.AppendLine("\r\n" + WebUtility.HtmlEncode(UserDescription));

			buffer.AppendLine("--" + boundary);
			buffer.AppendLine("Content-Disposition: form-data; name=\"useremail\"");
			buffer.AppendLine("\r\n" + WebUtility.HtmlEncode(UserEmail));

			buffer.AppendLine("--" + boundary);
			buffer.AppendLine("Content-Disposition: form-data; name=\"message\"");
			buffer.AppendLine("\r\n" + WebUtility.HtmlEncode(Message));

			buffer.AppendLine("--" + boundary);
			buffer.AppendLine("Content-Disposition: form-data; name=\"details\"");
			// The details part repeats the message and adds the system information through
			// GetDetailsInfo.
			buffer.AppendLine("\r\n" + WebUtility.HtmlEncode(GetDetailsInfo()));

			if (AssembliesInfo != null)
			{
				buffer.AppendLine("--" + boundary);
				buffer.AppendLine("Content-Disposition: form-data; name=\"assemblies\"");
				buffer.AppendLine("\r\n" + WebUtility.HtmlEncode(AssembliesInfo));
			}

			if (OpenedFormsInfo != null)
			{
				buffer.AppendLine("--" + boundary);
				buffer.AppendLine("Content-Disposition: form-data; name=\"openedforms\"");
				buffer.AppendLine("\r\n" + WebUtility.HtmlEncode(OpenedFormsInfo));
			}

			if (ProcessesInfo != null)
			{
				buffer.AppendLine("--" + boundary);
				buffer.AppendLine("Content-Disposition: form-data; name=\"processes\"");
				buffer.AppendLine("\r\n" + WebUtility.HtmlEncode(ProcessesInfo));
			}

			// Only the screenshot header goes into the text buffer; the raw JPEG bytes are copied
			// directly after the buffer's text in the byte array.
			if (Screenshot != null)
			{
				buffer.AppendLine("--" + boundary);
				buffer.AppendLine("Content-Disposition: form-data; name=\"screenshot\"; filename=\"screenshot.jpg\"");
				buffer.AppendLine("Content-Type: image/jpeg");
				buffer.AppendLine();
			}

			StringBuilder attachmentHeader = new StringBuilder();
			if (attachmentContent != null)
			{
				// When a screenshot is present, this line break ends its binary data before the
				// attachment boundary.
				if (Screenshot != null)
					attachmentHeader.AppendLine();
				attachmentHeader.AppendLine("--" + boundary);
				attachmentHeader.AppendFormat("Content-Disposition: form-data; name=\"attachment\"; filename=\"{0}\"", attachmentFileName);
				attachmentHeader.AppendLine();
				attachmentHeader.AppendLine("Content-Type: application/octet-stream");
				attachmentHeader.AppendLine();
			}

			// Code page 1251 is a single-byte encoding, so each character becomes one byte and the
			// character counts of the text pieces serve as byte offsets in the array below.
			Encoding enc = Encoding.GetEncoding(1251);
			// The leading CRLF ends the last part's content, whether text or binary, before the
			// closing delimiter.
			string endBoundary = "\r\n--" + boundary + "--\r\n";
			// размер Screenshot в байтах
			int ssBytesLength = this.Screenshot != null ? this.Screenshot.Length : 0;
			// размер attachmentContent в байтах
			int attBytesLength = attachmentContent != null ? attachmentContent.Length : 0;
			// The body is laid out as text headers, screenshot bytes, attachment header,
			// attachment bytes, closing boundary. For example, 1000 header bytes, a 50000-byte
			// screenshot and no attachment give 1000 + 50000 + 0 + 0 + 66 = 51066, since the
			// closing boundary here is 66 bytes.
			int totalBytesLength = enc.GetByteCount(buffer.ToString()) + ssBytesLength + enc.GetByteCount(attachmentHeader.ToString()) + attBytesLength + enc.GetByteCount(endBoundary);
			byte[] dataToSend = new byte[totalBytesLength];

			// записать заголовок
			enc.GetBytes(buffer.ToString(), 0, buffer.Length, dataToSend, 0);

			// записать тело Screenshot
			if (this.Screenshot != null)
				System.Buffer.BlockCopy(this.Screenshot, 0, dataToSend, buffer.Length, ssBytesLength);

			// записать заголовок ContentType бинарного файла
			if (attachmentContent != null)
			{
				enc.GetBytes(attachmentHeader.ToString(), 0, attachmentHeader.Length, dataToSend, buffer.Length + ssBytesLength);
				// записать тело бинарного файла
				System.Buffer.BlockCopy(attachmentContent, 0, dataToSend, buffer.Length + ssBytesLength + attachmentHeader.Length, attBytesLength);
			}

			// завершающая строка -boundary
			enc.GetBytes(endBoundary, 0, endBoundary.Length, dataToSend, buffer.Length + ssBytesLength + attachmentHeader.Length + attBytesLength);

			// Set the content length in the request headers  
			webRequest.ContentLength = dataToSend.Length;

			// Asynchronous mode returns at once; the callback later writes the body and waits for
			// the response on a pool thread, and the finished event is raised there.
			if (!synchronously)
			{
				webRequest.BeginGetRequestStream(new AsyncCallback(GetRequestStreamCallback), new SendRequestState(webRequest, dataToSend));
				return;
			}
			// Synchronous mode blocks until the body is written and the response arrives, then
			// raises SendReportFinished on the calling thread.
			SendWebRequest(dataToSend, webRequest, null);
		}

		/// <summary>
		/// Возвращает описание приложения в котором возникла ошибка.
		/// </summary>
		/// <returns></returns>
		internal static string GetApplicationTitle()
		{
			// Computed once, trying in turn the entry assembly's AssemblyTitle, the executable's
			// FileDescription, and finally its file name.
			if (staticAppTitle == null)
			{
				// GetEntryAssembly returns null when the process was started from unmanaged code.
				Assembly asm = Assembly.GetEntryAssembly();
				if (asm != null)
				{
					object[] asmTitles = asm.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
					if (asmTitles != null && asmTitles.Length > 0)
						staticAppTitle = ((AssemblyTitleAttribute)asmTitles[0]).Title;
				}

				if (string.IsNullOrEmpty(staticAppTitle))
				{
					string exePath = GetExecutablePath();
					staticAppTitle = FileVersionInfo.GetVersionInfo(exePath).FileDescription;
					if (staticAppTitle != null)
						staticAppTitle = staticAppTitle.Trim();

					if (string.IsNullOrEmpty(staticAppTitle))
						staticAppTitle = Path.GetFileName(exePath);
				}
			}
			return staticAppTitle;
		}

		private static string GetExecutablePath()
		{
			// Without a managed entry assembly, the path of the current process's executable is
			// read natively.
			Assembly asm = Assembly.GetEntryAssembly();
			if (asm != null)
				return Path.GetFullPath(asm.Location);

			const int MAX_PATH = 260;
			StringBuilder moduleName = new StringBuilder(MAX_PATH);
			// A null module handle asks for the current process's executable; a path longer than
			// 260 characters is truncated.
			GetModuleFileName(IntPtr.Zero, moduleName, moduleName.Capacity);
			return Path.GetFullPath(moduleName.ToString());
		}

		[DllImport("kernel32.dll", EntryPoint = "GetModuleFileName", SetLastError = false, CharSet = CharSet.Auto, ExactSpelling = false)]
		private static extern int GetModuleFileName([In] IntPtr hModule, [Out] [MarshalAs(UnmanagedType.LPTStr)] StringBuilder lpFilename, [In] [MarshalAs(UnmanagedType.U4)] int nSize);


		/// <summary>
		/// Возвращает версию приложения в котором возникла ошибка.
		/// </summary>
		/// <returns></returns>
		static string GetApplicationVersion()
		{
			// Cached like the title; an executable without a ProductVersion is reported as
			// 1.0.0.0.
			if (staticAppVersion == null)
			{
				string exePath = GetExecutablePath();
				staticAppVersion = FileVersionInfo.GetVersionInfo(exePath).ProductVersion;
				if (staticAppVersion != null)
					staticAppVersion = staticAppVersion.Trim();

				if (string.IsNullOrEmpty(staticAppVersion))
					staticAppVersion = "1.0.0.0";
			}
			return staticAppVersion;
		}

		#region Private Methods

		/// <summary>
		/// Runs on a thread-pool thread once the request stream is ready; the state object carries
		/// the request and body, so the callback does not read fields that a later SendReport may
		/// overwrite.
		/// </summary>
		void GetRequestStreamCallback(IAsyncResult asynchronousResult)
		{
			SendRequestState state = (SendRequestState)asynchronousResult.AsyncState;
			SendWebRequest(state.dataToSend, state.request, asynchronousResult);
		}

		/// <summary>
		/// Shared ending for both modes: writes the whole body, waits for the response and only
		/// closes it. Any exception, including an abort from CancelSending or an HTTP error status,
		/// is passed to SendReportFinished, which fires once per call in the finally block.
		/// </summary>
		void SendWebRequest(byte[] dataBuffer, HttpWebRequest webRequest, IAsyncResult asynchronousResult)
		{
			Exception exc = null;
			try
			{
				if (asynchronousResult == null)
				{	// режим синхронной работы
					// In this branch the field and the parameter refer to the same request,
					// created just before by SendReport.
					using (Stream requestStream = this.webRequest.GetRequestStream())
					{
						requestStream.Write(dataBuffer, 0, dataBuffer.Length);
					}
				}
				else
				{	// окончание асинхронной работы
					using (Stream requestStream = webRequest.EndGetRequestStream(asynchronousResult))
					{
						// write dataBuffer to the stream object
						requestStream.Write(dataBuffer, 0, dataBuffer.Length);

					}
				}

				//Get response  
				using (HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse())
				{
					// The response content is never read; a successful status alone counts as
					// delivery.
					response.Close();
				}
			}
			catch (Exception ex)
			{
				exc = ex;
			}
			finally
			{
				OnSendReportFinished(exc);
			}
		}

		/// <summary>
		/// Возвращает текстовый вид информации о сообщении об ошибке.
		/// </summary>
		/// <returns></returns>
		public string GetTextForSave()
		{
			// Carries the same content as the form, but unencoded and without the screenshot,
			// attachment and e-mail.
			StringBuilder b = new StringBuilder();

			b.Append(string.Format("Приложение: {0} v.{1}\r\n", GetApplicationTitle(), GetApplicationVersion()));

			if (RegistrationInfo != null)
			{
				b.Append("\r\nИнформация о регистрации: " + RegistrationInfo + "\r\n");
			}

			b.Append("\r\nОписание действий пользователя: " + this.UserDescription + "\r\n");
			b.Append("\r\nСообщение об ошибке: " + this.Message + "\r\n");

			b.Append("\r\nПодробности:\r\n" + GetDetailsInfo() + "\r\n");

			if (AssembliesInfo != null)
				b.Append("\r\nЗагруженные сборки:\r\n" + this.AssembliesInfo + "\r\n");

			if (OpenedFormsInfo != null)
				b.Append("\r\nОткрытые формы:\r\n" + this.OpenedFormsInfo + "\r\n");

			if (ProcessesInfo != null)
				b.AppendLine("\r\nСписок процессов:\r\n" + ProcessesInfo + "\r\n");

			return b.ToString();
		}

		/// <summary>
		/// Отменяет передачу отчета об ошибке.
		/// </summary>
		/// <returns></returns>
		public void CancelSending()
		{
			// Aborting makes the pending stream or response call throw, and that exception reaches
			// SendReportFinished; before any SendReport this does nothing.
			if (webRequest != null)
				webRequest.Abort();
		}

		void OnSendReportFinished(Exception exc)
		{
			// Raised on whichever thread finished the send, so subscribers that touch the UI must
			// marshal to their own thread.
			if (SendReportFinished != null)
				SendReportFinished(exc);
		}
		#endregion


		#region Helper Methods

		/// <summary>
		/// Builds the multi-line system text stored in systemInfo. The main block shares one try,
		/// so a failure there keeps only the lines written so far. The log folder, drives and
		/// environment are then added independently, each in its own try.
		/// </summary>
		private string GetSystemInfo()
		{
			StringBuilder strBuilder = new StringBuilder();

			try
			{
				//Получаем детальную информацию об архитектуре операционной системы
				SYSTEM_INFO structSystemInfo = new SYSTEM_INFO();
				GetNativeSystemInfo(ref structSystemInfo);
				// Casts the raw architecture code into the enum above for printing.
				var processorArchitecture = (PROCESSOR_ARCHITECTURE)structSystemInfo.wProcessorArchitecture;


				strBuilder.AppendLine(
					string.Format("ОС: {0} {1} {2}\r\nFramework: v{3}\r\n{4}"
						, Environment.OSVersion.Version.ToString()
						, Environment.OSVersion.ServicePack
						, processorArchitecture.ToString()
						, Environment.Version
						, HardwareInfo));

                var memoryStatusEx = new MEMORYSTATUSEX();
				GlobalMemoryStatusEx(memoryStatusEx);
				// Uses 1048576 bytes per MB with integer division; for example, 8589934592 total
				// bytes prints as 8192.
				strBuilder.AppendLine(string.Format("Свободной физической памяти: {0} из {1} Мб. (использовано {2}%).", memoryStatusEx.ullAvailPhys / 1048576, memoryStatusEx.ullTotalPhys / 1048576, memoryStatusEx.dwMemoryLoad));
				strBuilder.AppendLine(string.Format("Свободной виртуальной памяти: {0} из {1} Мб", memoryStatusEx.ullAvailPageFile / 1048576, memoryStatusEx.ullTotalPageFile / 1048576));

				strBuilder.AppendLine(string.Format("Имя компьютера: {0}", Environment.MachineName));
				strBuilder.AppendLine(string.Format("Имя пользователя в Windows: {0}", WindowsIdentity.GetCurrent().Name));
				strBuilder.AppendLine("Командная строка: " + Environment.CommandLine);
				strBuilder.AppendLine(string.Format("Разрядность приложения: {0}", Environment.Is64BitProcess ? "64 бита" : "32 бита"));

				ulong ticks;
				// Windows 6.0 and later have the 64-bit counter; older systems fall back to the
				// 32-bit one.
				if (Environment.OSVersion.Version.Major >= 6)
					ticks = GetTickCount64();
				else
					ticks = GetTickCount();

				// Boot time is now minus the milliseconds since start; for example, 3600000 ticks
				// gives one hour before now.
				DateTime osStartTime = DateTime.Now - TimeSpan.FromMilliseconds(ticks);
				strBuilder.AppendLine("Время запуска операционной системы: " + osStartTime);
				strBuilder.AppendLine("Время старта приложения: " + Process.GetCurrentProcess().StartTime);
				// current local time
				strBuilder.AppendLine("Время создания данного отчета: " + this.dateTime);

				// IP адреса
				try
				{
					// A DNS failure skips only the IP line; the addresses are joined with "; ".
					IPHostEntry he = Dns.GetHostEntry(Dns.GetHostName());
					string s = string.Empty;
					foreach (IPAddress ip in he.AddressList)
					{
						if (s != string.Empty)
							s += "; ";
						s += ip.ToString();
					}
					strBuilder.AppendLine("Список IP адресов: " + s);
				}
				catch { }

				// Virtual hooks; the base versions return empty text, so nothing is added unless a
				// derived class overrides them.
				strBuilder.Append(GetDisplayInfo());	// информация о разрешении экрана

				strBuilder.Append(GetPrintersInfo());	// информация о принтерах

				strBuilder.AppendLine(string.Format("Объекты USER: {0}, GDI: {1}", GetGuiResourcesUserCount(), GetGuiResourcesGDICount()));

				//Информация о COM портах
				try
				{
					// Each value under this key maps a device name to its COM port name; if the
					// key is missing, no line is added.
					using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM"))
					if (rk != null)
					{
						string comInfo = "";
						string[] ss = rk.GetValueNames();
						foreach (string s in ss)
						{
							if (comInfo.Length > 0)
								comInfo += ", ";
							string value = (string)rk.GetValue(s);
							comInfo += s + "=" + value;
						}
						strBuilder.AppendLine("Последовательные порты: " + comInfo);
					}
				}
				catch { }

				//Получить значения Current Dirrectory
				strBuilder.AppendLine("Текущий каталог: " + Directory.GetCurrentDirectory());
			}
			catch { }

			// Added even when the block above failed.
			strBuilder.AppendLine("Журналы протоколирования: " + Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"RALLATRO\Logs"));

			//Получить информацию о локальных дисках
			try
			{
				strBuilder.AppendLine("Информация о дисках:");
				foreach (DriveInfo di in DriveInfo.GetDrives())
				{
					strBuilder.Append(string.Format("Диск {0} :: Тип: {1}", di.Name, di.DriveType));
					// Only ready drives (not, say, an empty optical drive) report their file
					// system and sizes; sizes are given in whole MB.
					if (di.IsReady)
						strBuilder.Append(string.Format(", Файловая система: {0}, Всего: {1} Мб, Свободно: {2} Мб, Сводобно для пользователя: {3} Мб",
								di.DriveFormat, di.TotalSize / 1024L / 1024L, di.TotalFreeSpace / 1024L / 1024L, di.AvailableFreeSpace / 1024L / 1024L));

					strBuilder.AppendLine();
				}
			}
			catch { }
			//Получить переменны окружения
			try
			{
				strBuilder.AppendLine("Переменные окружения:");
				foreach (System.Collections.DictionaryEntry s in Environment.GetEnvironmentVariables())
				{
					strBuilder.AppendLine("\t" + s.Key + ": " + s.Value);
				}
			}
			catch { }
			
			// Trailing line breaks are trimmed so that GetDetailsInfo controls the spacing after
			// this text.
			return strBuilder.ToString().TrimEnd(new char[] { '\r', '\n' });
		}

		protected virtual string GetDisplayInfo()
		{
			return string.Empty;
		}

		protected virtual string GetPrintersInfo()
		{
			return string.Empty;
		}


		/// <summary>
		/// Describes only the first processor WMI returns. On error it yields a bracketed error
		/// text instead, which is non-empty and is therefore cached by the constructor.
		/// </summary>
		static string GetSystemHardwareInfo()
		{
			StringBuilder b = new StringBuilder();
			try
			{
				//Получить информацию о процессоре
				using (ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT Name, Version FROM Win32_Processor"))
				{
					using (ManagementObjectCollection moc = mos.Get())
					{
						foreach (ManagementObject mo in moc)
						{
							b.AppendFormat("Процессор: {0} {1}", mo.Properties["Name"].Value.ToString().Trim(), mo.Properties["Version"].Value.ToString().Trim());
							break; // берем информацию с первого процессора
						}
					}
				}
			}
			catch (Exception exc)
			{
				b.AppendFormat("<Не удалось получить информацию о процессоре: {0}>", exc.ToString());
			}
			return b.ToString();

		}

		/// <summary>
		/// Message and details come first, each followed by a blank line, then a separator and the
		/// system information; null pieces are skipped.
		/// </summary>
		public string GetDetailsInfo()
		{
			StringBuilder b = new StringBuilder();

			if (Message != null)
			{
				b.AppendLine(Message);
				b.AppendLine();
			}
			if (details != null)
			{
				b.AppendLine(details);
				b.AppendLine();
			}
			b.AppendLine("---------------------- Информация о системе ----------------------");
			b.AppendLine(systemInfo);
			b.AppendLine();

			return b.ToString();
		}

		public static string NormalizeNewLines(string sourceString)
		{
			// Replaces each LF that has no CR before it, so "a\nb\r\nc" becomes "a\r\nb\r\nc" on
			// Windows, and existing CRLF pairs are not doubled.
			return Regex.Replace(sourceString, @"(?<!\r)\n", Environment.NewLine);
		}

		/// <summary>
		/// Parses a WMI CIM datetime of the form yyyyMMddHHmmss.ffffff+UUU down to milliseconds;
		/// the UTC offset is ignored, so the value is taken as written.
		/// </summary>
		private static DateTime ParseCIMDateTime(string wmiDate)
		{
			DateTime dt = DateTime.MinValue;
			if (wmiDate != null && wmiDate.IndexOf('.') != -1)
			{
				// v1: 2020 10 23 10 16 26 . 376745 + 300 : 2020.10.23 10:16:26.376745
				// v2: 2021 10	17	21	27	19	.	687393	+ 240 : 2021.10.17 21:27:19.687393 
				string wmiMicroseconds = wmiDate.Substring(0, wmiDate.IndexOf('.') + 4);
				// Keeping three fraction digits gives exactly 18 characters:
				// "20201023101626.376745+300" becomes "20201023101626.376" and parses to
				// 2020-10-23 10:16:26.376. Any other length returns DateTime.MinValue.
				if (wmiMicroseconds.Length == 18)
				{
					// year
					int YY = int.Parse(wmiMicroseconds.Substring(0, 4));
					// month
					int MM = int.Parse(wmiMicroseconds.Substring(4, 2));
					// day
					int DD = int.Parse(wmiMicroseconds.Substring(6, 2));
					// hours
					int hh = int.Parse(wmiMicroseconds.Substring(8, 2));
					// min
					int mm = int.Parse(wmiMicroseconds.Substring(10, 2));
					// sec
					int ss = int.Parse(wmiMicroseconds.Substring(12, 2));
					// msec
					int mi = int.Parse(wmiMicroseconds.Substring(15, 3));
					dt = new DateTime(YY, MM, DD, hh, mm, ss, mi);
				}
			}
			return dt;
		}

		/// <summary>
		/// Lists every assembly loaded into the current domain as "name, version, build date,
		/// path", sorted by name; if one assembly fails, it is marked with X and the error rather
		/// than dropped.
		/// </summary>
		private string GetAssembliesInformation()
		{
			var asms = new List<AssemblyInfo>();

			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				var info = new AssemblyInfo();
				info.AssemblyName = asm.GetName().Name;

				try
				{
					info.Version = GetAssemblyFileVersion(asm);
					info.BuildDate = GetAssemblyBuildDate(asm);
					// Dynamic assemblies have no file, so their path is empty.
					info.Path = asm.IsDynamic ? "" : asm.Location;
				}
				catch (Exception exc)
				{
					info.Version = "X";
					info.BuildDate = "X";
					info.Path = "Ошибка: " + exc.Message;
				}

				asms.Add(info);
			}

			// отсортируем по именам
			StringBuilder asmInfo = new StringBuilder();
			foreach (AssemblyInfo asm in asms.OrderBy(a => a.AssemblyName))
			{
				if (asmInfo.Length != 0)
					asmInfo.AppendLine();
				asmInfo.AppendFormat("{0}, {1}, {2}, {3}", asm.AssemblyName, asm.Version, asm.BuildDate, asm.Path);
			}

			// обрезаем пустые строки в конце
			return asmInfo.ToString().TrimEnd(new char[] { '\r', '\n' });
		}

		class AssemblyInfo
		{
			public string AssemblyName;
			public string Version;
			public string BuildDate;
			public string Path;
		}

		private string GetAssemblyFileVersion(Assembly a)
		{
			string fileVersion;

			// File-based assemblies report the Win32 file version, which can differ from the
			// assembly version; dynamic or file-less ones fall back to the assembly version.
			if (!a.IsDynamic && a.Location.Length != 0)
			{
				try
				{
					FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(a.Location);
					fileVersion = string.Format("{0}.{1}.{2}.{3}", fvi.FileMajorPart, fvi.FileMinorPart, fvi.FileBuildPart, fvi.FilePrivatePart);
				}
				catch
				{
					fileVersion = "(error)";
				}
			}
			else
				return a.GetName().Version.ToString();

			return fileVersion;
		}

		private string GetAssemblyBuildDate(Assembly a)
		{
			// The file's last write time is shown as the build date; assemblies without a file get
			// an empty date.
			if (!a.IsDynamic && a.Location.Length != 0)
				return File.GetLastWriteTime(a.Location).ToString("yyyy-MM-dd HH:mm");
			return string.Empty;
		}
		#endregion

		#region win32 calls
		// hProcess : A handle to the process. The handle must have the PROCESS_QUERY_INFORMATION access right.
		// uiFlags : The kind of GUI objects to be counted.
		[DllImport("user32.dll")]
		private static extern uint GetGuiResources(IntPtr hProcess, uint uiFlags);

		// GDI Quota 5000
		public static uint GetGuiResourcesGDICount()
		{
			// Flag 0 counts the current process's GDI objects; flag 1 below counts its USER
			// objects.
			return GetGuiResources(Process.GetCurrentProcess().Handle, 0);
		}

		// USER Quota 7500
		public static uint GetGuiResourcesUserCount()
		{
			return GetGuiResources(Process.GetCurrentProcess().Handle, 1);
		}
		#endregion

		#region IDisposable Members

		bool disposed = false;
		/// <summary>
		/// Only drops references to the request and binary data so they can be collected; it does
		/// not abort a send in progress, which is what CancelSending does. Repeated calls do
		/// nothing.
		/// </summary>
		public void Dispose()
		{
			if (!disposed)
			{
				if (webRequest != null)
				{
					webRequest = null;
				}
				attachmentContent = null;
				Screenshot = null;

				disposed = true;
			}

		}

		#endregion

		/// <summary>
		/// Carries the request and body through BeginGetRequestStream to GetRequestStreamCallback.
		/// </summary>
		class SendRequestState
		{
			public HttpWebRequest request;
			public byte[] dataToSend;

			public SendRequestState(HttpWebRequest request, byte[] dataToSend)
			{
				this.request = request;
				this.dataToSend = dataToSend;
			}
		}



	}
}
