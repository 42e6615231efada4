/*
 * Hosts a WPF desktop app that builds a dependency-injection host with file logging, then on
 * startup decides whether to exit, relaunch elevated or continue. When it continues, it enforces a
 * single instance, picks a language dictionary, shows the main window and starts the VR side. The
 * VR side is an IPC server, a SteamVR battery reporter and a separate ZenroLia overlay process.
 * The udcap driver folder is registered in SteamVR's openvrpaths.vrpath file. On exit those
 * services are stopped and the overlay process is killed before the host is stopped and disposed.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using VelbeDor.Extensions;
using VelbeDor.libs;
using VelbeDor.Services;

namespace VelbeDor
{
	/// <summary>
	/// App.xaml 的交互逻辑
	/// </summary>
	public partial class App : Application
	{
		/// <summary>
		/// Built in the constructor, started in OnStartup, and stopped and disposed in OnExit.
		/// </summary>
		private readonly IHost _host;

		private readonly ILogger<App> _logger;
		/// <summary>
		/// Set only by StartZenroLiaProcess; OnExit kills it if it is still running.
		/// </summary>
		private Process _vrOverlayProcess;
		/// <summary>
		/// Keeping the named mutex in a field keeps it reachable, so it is held for the life of the
		/// process.
		/// </summary>
		private Mutex mutex;

		public bool IsSteamLaunch { get; private set; }

		public App()
		{
			// The global minimum level is Error, while the "VR Driver" and TelemetryService
			// sources log from Debug. Files roll daily with at most 1 GiB each, and 31 files are
			// kept.
			_host = Host.CreateDefaultBuilder()
				.UseSerilog((host, loggerConfiguration) =>
				{
					loggerConfiguration.WriteTo.File(
						path: "app.log",
						restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Verbose,
						outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
						fileSizeLimitBytes: 1024L * 1024 * 1024,
						rollingInterval: RollingInterval.Day,
						retainedFileCountLimit: 31
					).MinimumLevel.Error()
					 .MinimumLevel.Override("VR Driver", Serilog.Events.LogEventLevel.Debug)
					 .MinimumLevel.Override("VelbeDor.Services.TelemetryService", Serilog.Events.LogEventLevel.Debug);
				})
				.ConfigureServices((services) =>
				{
					services.AddMyViews().AddMyServices();
				}).Build();
			// Resolved before the host is started so that OnStartup can log the elevation and
			// startup failures.
			_logger = _host.Services.GetRequiredService<ILogger<App>>();
		}

		/// <summary>
		/// Looks for another process with the same name and brings its main window forward,
		/// stopping at the first match. If there is none, it does nothing.
		/// </summary>
		public static void RaiseOtherProcess()
		{
			Process process = Process.GetCurrentProcess();
			Process[] processesByName = Process.GetProcessesByName(process.ProcessName);
			foreach (Process otherProcess in processesByName)
			{
				if (process.Id != otherProcess.Id)
				{
					nint mainWindowHandle = otherProcess.MainWindowHandle;
					if (Win32Api.IsIconic(mainWindowHandle))
					{
						Win32Api.ShowWindowAsync(mainWindowHandle, 9);
					}
					Win32Api.ShowWindow(mainWindowHandle, 9);
					Win32Api.ShowWindow(mainWindowHandle, 5);
					Win32Api.SendMessage(mainWindowHandle, 24u, IntPtr.Zero, new IntPtr(3));
					Win32Api.SetForegroundWindow(mainWindowHandle);
					break;
				}
			}
		}

		protected override void OnStartup(StartupEventArgs e)
		{
            // Only the first argument is checked, so "--steam" and "--test" cannot both take
            // effect.
            bool isSteamLaunch = e.Args.Length != 0 && e.Args[0] == "--steam";
            IsSteamLaunch = isSteamLaunch;
			if (e.Args.Length != 0 && e.Args[0] == "--test")
			{
				ServiceCollectionExtensions.IsTest = true;
			}
			else
			{
				ServiceCollectionExtensions.IsTest = false;
			}
            if (isSteamLaunch)
            {
                // The section is reloaded so the current value is read. A Steam launch exits
                // unless IsSteamOpen parses as true, so a missing value, an unparsable value and
                // "false" all shut the app down.
                AppConfigStore.RefreshSection("appSettings");
                if (!bool.TryParse(AppConfigStore.AppSettings["IsSteamOpen"], out var result) || !result)
                {
                    Shutdown();
                    return;
                }
            }
			bool isInSystemDirectory = IsInstalledInSystemDirectory();
			bool isAdministrator = new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent()).IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
			// An install under a system folder needs admin rights, so a non-admin run is
			// relaunched with elevation.
			if (isInSystemDirectory && !isAdministrator)
			{
				ProcessStartInfo processStartInfo = new ProcessStartInfo();
				processStartInfo.UseShellExecute = true;
				processStartInfo.WorkingDirectory = Environment.CurrentDirectory;
				// Location points at the managed .dll, so the .exe beside it is started instead,
				// e.g. "VelbeDor.dll" becomes "VelbeDor.exe".
				processStartInfo.FileName = Assembly.GetExecutingAssembly().Location.Replace(".dll", ".exe");
				// The "runas" verb requests elevation and only works with UseShellExecute set
				// above.
				processStartInfo.Verb = "runas";
				if (e.Args.Length != 0)
				{
					processStartInfo.Arguments = string.Join(" ", e.Args);
				}
				try
				{
					// If the elevated copy starts, this instance exits. If starting throws, for
					// example when the elevation prompt is declined, startup goes on with normal
					// rights.
					Process.Start(processStartInfo);
					Current.Shutdown();
					return;
				}
				catch (Exception ex)
				{
					_logger?.LogWarning(ex, "Failed to elevate privileges, continuing with normal rights");
				}
			}
			// These steps run before the mutex check, so a second instance also starts the host
			// and telemetry before it shuts down.
			AppConfigStore.Initialize();
			_host.Start();
			_host.Services.GetRequiredService<TelemetryService>().Initialize();

			// 互斥检查
			bool createdNew = false;
			// createdNew is false when another instance already owns the named mutex. In that case
			// its window is raised and this instance shuts down.
			mutex = new Mutex(initiallyOwned: true, "Brirovan", out createdNew);
			if (!createdNew)
			{
				RaiseOtherProcess();
				Shutdown();
				return;
			}

			List<ResourceDictionary> languageDictionaries = new List<ResourceDictionary>
			{
				new ResourceDictionary
				{
					Source = new Uri("/Languages/zh-CN.xaml", UriKind.Relative)
				},
				new ResourceDictionary
				{
					Source = new Uri("/Languages/en-US.xaml", UriKind.Relative)
				},
				new ResourceDictionary
				{
					Source = new Uri("/Languages/ja-JP.xaml", UriKind.Relative)
				}
			};
			AppConfigStore.RefreshSection("appSettings");
			string language = AppConfigStore.AppSettings["Language"];
			// With no saved setting, the OS UI culture name is used. A culture such as "fr-FR"
			// hits the default case and becomes "en-US" with index "1".
			if (string.IsNullOrEmpty(language))
			{
				language = System.Globalization.CultureInfo.CurrentUICulture.Name;
			}
			switch (language)
			{
				case "zh-CN":
					VelbeDor.Setting.OSCManager.LanguageIndex = "0";
					break;
				case "en-US":
					VelbeDor.Setting.OSCManager.LanguageIndex = "1";
					break;
				case "ja-JP":
					VelbeDor.Setting.OSCManager.LanguageIndex = "2";
					break;
				default:
					VelbeDor.Setting.OSCManager.LanguageIndex = "1";
					language = "en-US";
					break;
			}
			// After the switch, language is always one of the three cultures, so this URI always
			// matches one of the dictionaries. For example, "ja-JP" gives "/Languages/ja-JP.xaml",
			// the third entry.
			string requestedCulture = new Uri("/Languages/" + language + ".xaml", UriKind.Relative).ToString();
			ResourceDictionary dictionary = languageDictionaries.FirstOrDefault((ResourceDictionary d) => d.Source.OriginalString.Equals(requestedCulture));
			if (dictionary != null)
			{
				Application.Current.Resources.MergedDictionaries.Remove(dictionary);
				// Adding the dictionary last gives its keys precedence over the same keys in
				// dictionaries merged earlier.
				Application.Current.Resources.MergedDictionaries.Add(dictionary);
			}
			// These handlers are attached only after the steps above, so failures earlier in
			// startup are not logged through them. An AppDomain-level exception also closes the
			// main window.
			AppDomain.CurrentDomain.UnhandledException += delegate (object s, UnhandledExceptionEventArgs eventArgs)
			{
				LogUnhandledException(eventArgs.ExceptionObject as Exception, "AppDomain.CurrentDomain.UnhandledException");
				MainWindow?.Close();
			};
			// Handled is not set, so a dispatcher exception is only logged and still propagates.
			Dispatcher.UnhandledException += delegate (object s, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs ex)
			{
				LogUnhandledException(ex.Exception, "AppDomain.CurrentDomain.UnhandledException");
			};
			TaskScheduler.UnobservedTaskException += delegate (object s, UnobservedTaskExceptionEventArgs args)
			{
				LogUnhandledException(args.Exception, "TaskScheduler.UnobservedTaskException");
			};
			MainWindow = _host.Services.GetRequiredService<MainWindow>();
			MainWindow.Show();
			base.OnStartup(e);
			// Runs after the window is shown, so a failure here comes after the UI is up.
			AddOpenVRPath();
			StartVrOverlay();
		}

		/// <summary>
		/// An exception in any step skips the steps after it, logs a warning and leaves the app
		/// running.
		/// </summary>
		private void StartVrOverlay()
		{
			try
			{
				_host.Services.GetRequiredService<VrIpcServer>().Start();
				_host.Services.GetRequiredService<SteamVrBatteryReporter>().Start();
				StartZenroLiaProcess();
			}
			catch (Exception ex)
			{
				_logger?.LogWarning(ex, "VR Overlay 启动失败");
			}
		}

		private void StartZenroLiaProcess()
		{
			// The overlay executable must sit in a ZenroLia folder under the app folder. If
			// it is missing, this logs a warning and returns.
			string path = Path.Combine(AppContext.BaseDirectory, "ZenroLia", "ZenroLia.exe");
			if (!File.Exists(path))
			{
				_logger?.LogWarning("未找到 ZenroLia.exe: {Path}", path);
				return;
			}
			try
			{
				ProcessStartInfo psi = new ProcessStartInfo
				{
					FileName = path,
					Arguments = @"--pipe udcap\vr_state",
					WorkingDirectory = Path.GetDirectoryName(path),
					UseShellExecute = true
				};
				// The Process reference is kept so that OnExit can kill the overlay.
				_vrOverlayProcess = Process.Start(psi);
				_logger?.LogInformation("已启动 ZenroLia: {Exe}", path);
			}
			catch (Exception ex)
			{
				_logger?.LogWarning(ex, "启动 ZenroLia 失败");
			}
		}

		/// <summary>
		/// Comparison is case-insensitive through lowercasing. For example, "C:\Program
		/// Files\VelbeDor\" becomes "c:\program files\velbedor\", which starts with "c:\program
		/// files", so the result is true. A path on a drive other than the system drive returns
		/// false at once.
		/// </summary>
		private bool IsInstalledInSystemDirectory()
		{
			try
			{
				string baseDirectory = AppDomain.CurrentDomain.BaseDirectory.ToLower();
				// The first three characters of the system folder are its drive root, such as
				// "c:\".
				string systemDriveRoot = Environment.GetFolderPath(Environment.SpecialFolder.System).Substring(0, 3).ToLower();
				if (!baseDirectory.StartsWith(systemDriveRoot))
				{
					return false;
				}
				string[] systemFolders = new string[6]
				{
					Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).ToLower(),
					Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86).ToLower(),
					Environment.GetFolderPath(Environment.SpecialFolder.System).ToLower(),
					Environment.GetFolderPath(Environment.SpecialFolder.Windows).ToLower(),
					Path.Combine(systemDriveRoot, "program files").ToLower(),
					Path.Combine(systemDriveRoot, "program files (x86)").ToLower()
				};
				foreach (string folder in systemFolders)
				{
					if (baseDirectory.StartsWith(folder))
					{
						return true;
					}
				}
				return false;
			}
			catch (Exception ex)
			{
				_logger?.LogWarning(ex, "Error checking installation directory, assuming admin rights needed");
				// If the check throws, the result is true, so an elevated relaunch is attempted.
				return true;
			}
		}

		/// <summary>
		/// Each external_drivers entry containing "udcap" that is not exactly BaseDirectory +
		/// "udcap\" is removed. If that exact entry is found, the method returns without writing.
		/// Otherwise the entry is put first and the file is rewritten. A missing file means nothing
		/// is changed.
		/// </summary>
		public void AddOpenVRPath()
		{
			string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\openvr\\openvrpaths.vrpath";
			if (!File.Exists(path))
			{
				return;
			}
			string json = File.ReadAllText(path);
			Newtonsoft.Json.Linq.JObject jObject = Newtonsoft.Json.Linq.JObject.Parse(json);
			Newtonsoft.Json.Linq.JArray jArray = jObject["external_drivers"] as Newtonsoft.Json.Linq.JArray;
			if (jArray == null)
			{
				jArray = new Newtonsoft.Json.Linq.JArray();
			}
			for (int i = 0; i < jArray.Count; i++)
			{
				if (jArray.ElementAt(i).ToString().Contains("udcap"))
				{
					if (jArray.ElementAt(i).ToString() != AppDomain.CurrentDomain.BaseDirectory + "udcap\\")
					{
						jArray.RemoveAt(i);
						// Stepping the index back keeps the loop from skipping the entry that
						// shifted into the removed slot.
						i--;
						continue;
					}
					// Returning here leaves any later "udcap" entries in place and writes nothing
					// back.
					return;
				}
			}
			string content = AppDomain.CurrentDomain.BaseDirectory + "udcap\\";
			jArray.AddFirst(content);
			jObject["external_drivers"] = jArray;
			json = jObject.ToString();
			File.WriteAllText(path, json);
		}

		/// <summary>
		/// Removes every entry containing "udcap", whatever its folder, and rewrites the file even
		/// if nothing was removed.
		/// </summary>
		public void RemoveOpenVRPath()
		{
			string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\openvr\\openvrpaths.vrpath";
			if (!File.Exists(path))
			{
				return;
			}
			string json = File.ReadAllText(path);
			Newtonsoft.Json.Linq.JObject jObject = Newtonsoft.Json.Linq.JObject.Parse(json);
			Newtonsoft.Json.Linq.JArray jArray = jObject["external_drivers"] as Newtonsoft.Json.Linq.JArray;
			if (jArray == null)
			{
				return;
			}
			for (int i = 0; i < jArray.Count; i++)
			{
				if (jArray.ElementAt(i).ToString().Contains("udcap"))
				{
					jArray.RemoveAt(i);
					i--;
				}
			}
			jObject["external_drivers"] = jArray;
			json = jObject.ToString();
			File.WriteAllText(path, json);
		}

		/// <summary>
		/// Each stop runs in its own try block, so one failure does not skip the rest. GetService
		/// returns null for an unregistered service, and the null-conditional calls then do
		/// nothing.
		/// </summary>
		protected override void OnExit(ExitEventArgs e)
		{
			try
			{
				_host.Services.GetService<VrIpcServer>()?.Stop();
			}
			catch (Exception ex)
			{
				_logger?.LogWarning(ex, "VR IPC 服务端停止异常");
			}
			try
			{
				_host.Services.GetService<SteamVrBatteryReporter>()?.Stop();
			}
			catch (Exception ex)
			{
				_logger?.LogWarning(ex, "SteamVR 电量上报服务停止异常");
			}
			try
			{
				if (_vrOverlayProcess != null && !_vrOverlayProcess.HasExited)
				{
					_vrOverlayProcess.Kill();
				}
			}
			catch (Exception ex)
			{
				_logger?.LogDebug(ex, "ZenroLia 进程回收异常");
			}
			_vrOverlayProcess = null;
			TelemetryService telemetryService = _host.Services.GetService<TelemetryService>();
			// Telemetry is shut down and disposed before the host stops.
			telemetryService?.Shutdown();
			telemetryService?.Dispose();
			// Waited for here: an await would hand the rest of the exit to a dispatcher that is
			// shutting down, and the host might never be disposed.
			_host.StopAsync().GetAwaiter().GetResult();
			_host.Dispose();
			base.OnExit(e);
		}

		private void LogUnhandledException(Exception e, string @event)
		{
			// The event name is appended to the message text and is not passed as a structured log
			// property.
			_logger.LogError(e, "Unhandled exception occured: " + @event);
		}
	}
}
