/*
 * Lists the installed plug-ins and lets the user install or uninstall them. The constructor fixes
 * the plug-in folder and starts a timer that rescans it every five seconds and replaces
 * PluginCollection. Install and uninstall dispose that timer and launch an external program
 * without waiting for it. They then start a new timer so later scans show the change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Services;
using NLog;
using LanreTor.Domain.Model;
using IMessageBoxService = Services.IMessageBoxService;
using Properties = WelreNix.Util.Properties;

namespace LanreTor.ViewModel
{
	internal class PluginsManagementViewModel : ControlViewModelBase
	{
		#region Fields 
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		private ObservableCollection<Plugin> pluginCollection;
		private string pluginsPath;
		private Plugin plugin;
		private Plugin selectedPlugin;

		private Timer updatePluginsTimer;

		private TimerCallback callbackUpdating;
		#endregion

		#region STRINGs
		public string Title
		{
			get { return Properties.Resources.Plugins_Management; }
		}

		public string InstalledPlugins
		{
			get { return Properties.Resources.Installed_Plugins; }
		}

		public string NewInstall
		{
			get { return Properties.Resources.New_Install; }
		}
		#endregion

		#region Properties
		public ObservableCollection<Plugin> PluginCollection
		{
			get
			{
				return this.pluginCollection;
			}

			set
			{
				if (value != null)
				{
					// Copies the items into a new collection and raises the change notification; a
					// null value is ignored, so the previous list stays.
					this.pluginCollection = new ObservableCollection<Plugin>(value);
					this.OnPropertyChanged("PluginCollection");
				}
			}
		}

		public Plugin SelectedPlugin
		{
			get
			{
				return this.selectedPlugin;
			}

			set
			{
				this.selectedPlugin = value;
				this.OnPropertyChanged("SelectedPlugin");
			}
		}
		#endregion

		#region Construtor
		public PluginsManagementViewModel()
		{
			this.pluginsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConfigurationTool", "plugins");
			this.callbackUpdating = new TimerCallback(AutoUpdatingTimeEvent);

			this.StartUpdating();
		}
		#endregion

		#region Methods
		/// <summary>
		/// Open a "Exe File" to install a plug-in.
		/// </summary>
		public void InstallPlugin()
		{
			// Pairs with the StartUpdating at the end, which creates a new timer; without this
			// stop, the old timer would keep running alongside it.
			this.StopUpdating();

			// Opens a file dialog and gets the plugin installer path.
			string filename = this.GetService<IMessageBoxService>().OpenFileDialog(".exe", "Exe Files |*.exe");

			// If an installer was selected then runs it into the plugins directory.
			if (filename != string.Empty)
			{
				// Takes the text after the last backslash, e.g. C:\dl\Foo.exe gives Foo.exe; with
				// no backslash, LastIndexOf returns -1 and the whole string is kept.
				int lastBackslash = filename.LastIndexOf(char.Parse(@"\"));
				string pluginName = filename.Substring(lastBackslash + 1);

				if (filename != string.Empty)
				{
					Logger.Info(@"Installing the plugin: " + pluginName);
				}
				
				try
				{
					// Passes " /D=" followed by the plug-in folder as the argument string and
					// returns once the process starts, without waiting for it to finish.
					Process.Start(filename, @" /D=" + this.pluginsPath)?.Dispose();
				}
				catch(Exception exc)
				{
					this.GetService<IMessageBoxService>().ShowInfoMessage(Properties.Resources.Unable_to_install_the_plugin_Please_check_the_logs);
					Logger.Error(string.Format("Unable to install the plugin: {0}. Reason: {1}", pluginName, exc.Message));
				}
			}

			this.SelectedPlugin = null;
			this.StartUpdating();
		}

		public void UninstallPlugin(Plugin plugin)
		{
			this.StopUpdating();

			this.plugin = plugin;
			string pluginName = plugin.PluginName;

			Logger.Info(@"Uninstalling the plugin: " + pluginName);

			try
			{
				// Runs the uninstaller path set by GetInstalledPlugins; the list changes only when
				// a later scan sees the folder change.
				Process.Start(plugin.UninstallFilePath)?.Dispose();
			}
			catch(Exception exc)
			{
				bool userAbortedTheProcess = false;

				if (exc is Win32Exception)
				{
					Win32Exception win32Exception = exc as Win32Exception;
					if (win32Exception != null)
					{
						// Only a Win32Exception with native error code 0x4C7 counts as aborted by
						// the user; it is neither shown nor logged, while every other failure is
						// reported.
						userAbortedTheProcess = (win32Exception.NativeErrorCode == 0x4C7);
					}
				}

				if (!userAbortedTheProcess)
				{
					this.GetService<IMessageBoxService>().ShowInfoMessage(Properties.Resources.Unable_to_uninstall_the_plugin_Please_check_the_logs);
					Logger.Error(string.Format("Unable to uninstall the plugin: {0}. Reason: {1}", pluginName, exc.Message));
				}
			}

			this.SelectedPlugin = null;
			this.StartUpdating();
		}

		public void StartUpdating()
		{
			TimeSpan period = TimeSpan.FromSeconds(5);
			// The first scan runs after 10 ms, then every five seconds.
			this.updatePluginsTimer = new Timer(this.callbackUpdating, null, new TimeSpan(0, 0, 0, 0, 10), period);
		}

		public void StopUpdating()
		{
			this.updatePluginsTimer.Dispose();
		}

		private void AutoUpdatingTimeEvent(object state)
		{
			try
			{
				// Runs on a thread-pool thread; any failure is logged and the previous list stays
				// in place.
				this.PluginCollection = new ObservableCollection<Plugin>(this.GetInstalledPlugins());
			}
			catch(Exception exc)
			{
				Logger.Error(string.Format("Error updating installed plugins. Reason: {0}", exc.Message));
			}
		}

		private List<Plugin> GetInstalledPlugins()
		{
			List<Plugin> installedPlugins = new List<Plugin>();

			if (Directory.Exists(this.pluginsPath))
			{
				List<string> pluginsDirPathList = Directory.GetDirectories(this.pluginsPath).ToList();

				// A subfolder counts only if it holds main.html; e.g. plugins\Maps gives the name
				// Maps, with Maps\Uninstall.exe as its uninstaller.
				foreach(string pluginDirPath in pluginsDirPathList)
				{
					// Only looking for installed plugins.
					if (File.Exists(Path.Combine(pluginDirPath, "main.html")))
					{
						int lastBackslash = pluginDirPath.LastIndexOf(char.Parse(@"\"));

						var plugin = new Plugin();
						plugin.PluginName = pluginDirPath.Substring(lastBackslash + 1);
						plugin.UninstallFilePath = Path.Combine(pluginDirPath, "Uninstall.exe");
						installedPlugins.Add(plugin);
					}
				}
			}

			return installedPlugins;
		}
		#endregion
	}
}
