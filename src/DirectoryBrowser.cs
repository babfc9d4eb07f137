/*
 * Wraps FolderBrowserDialog: ShowDialog sets the prompt and shows it, and DirectoryPath then reads
 * the folder picked.
 */
using System;
using System.Windows.Forms;

namespace XBT
{
	public class DirectoryBrowser
	{
		private FolderBrowserDialog folderBrowser = new FolderBrowserDialog();

		public string DirectoryPath											// the folder chosen
		{
			get { return folderBrowser.SelectedPath; }
		}

		public DialogResult ShowDialog(string description)
		{
			folderBrowser.Description = description;
			return folderBrowser.ShowDialog();
		}
	}
}
