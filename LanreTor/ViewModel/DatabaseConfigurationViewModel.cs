/*
 * Supplies localized label text for a database configuration view and lets the user pick an export
 * folder, which is written into a given text box.
 */
using Microsoft.Win32;
using WelreNix.Util.Properties;
using System;
using System.Windows.Controls;

namespace LanreTor.ViewModel
{
    internal class DatabaseConfigurationViewModel
        :ControlViewModelBase
    {
        public string Title => Resources.Database_Configuration;

        public string DatabaseExportDirectory => Resources.Database_Export_Directory;

        public string IPAddress => Resources.IP_Address;

        public string Username => Resources.Username;

        public string Password => Resources.Password;

        public string Port => Resources.Port;

        public string SelectDirectory => Resources.Select_Directory;

        /// <summary>
        /// Uses a file dialog as a folder picker. With name and existence checks off, the user can
        /// accept the placeholder name in any folder, and only the folder part of the returned path
        /// is kept, so accepting in C:\Exports yields C:\Exports.
        /// </summary>
        internal void FileDialog(TextBox textBoxDirectory)
        {

            OpenFileDialog openFile = new OpenFileDialog
            {
                CheckFileExists = false,
                ValidateNames = false,
                CheckPathExists = true,
                FileName = Resources.Select_Folder,
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
            };
            if (openFile.ShowDialog().Value)
            {
                textBoxDirectory.Text = System.IO.Path.GetDirectoryName(openFile.FileName);
            }
        }

    }



}
