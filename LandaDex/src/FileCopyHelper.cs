using System;
using System.IO;
using System.Collections.Generic;
using LandaDex.EventHelper;


namespace LandaDex
{
    public class FileCopyHelper
    {
        public event EventHandler<ProgressBarInfoEventArgs> evUpdateFileCopy;
        private bool m_OverWriteMode = true;

        public FileCopyHelper()
        {
        }

        /// <summary>
        /// Determines whether files shall be overwritten.
        /// </summary>
        public bool OverWriteMode
        { 
            get{ return m_OverWriteMode; }
            set{ m_OverWriteMode = value; }
        }
      
        /// <summary>
        /// Copies the source directory recusively to destination paths.
        /// </summary>
        /// <param name="src">Source directory</param>
        /// <param name="dst">Destination directory</param>
        public void CopyDirectory(string src, string dst)
		{
			int maxCount = 0; int count = 0;
            // Counting first gives the total so every progress event can report the count out of
            // the maximum.
            InternalCountDirFiles(src, ref maxCount);
			InternalCopyDirectory(src, dst, maxCount, ref count);
		}

        /// <summary>
        /// Copies the source directory recusively to destination paths
        /// reporting the progress for each copied file.
        /// This routine is "self organized". ie. it calls itself...
        /// May be slow depending on the number of directories and subdirectories.
        /// </summary>
        /// <param name="src">Source directory</param>
        /// <param name="dst">Destination directory</param>
		private void InternalCopyDirectory(string src, string dst, int aMaxCount, ref int aCounter)
		{
			// A trailing separator is added so file and folder names can be appended by
			// concatenation.
			if(dst[dst.Length-1]!=Path.DirectorySeparatorChar)
                dst += Path.DirectorySeparatorChar;
			if (!Directory.Exists(dst)) 
                Directory.CreateDirectory(dst);
			try 
			{
				String[] filesOrDirsArray = Directory.GetFileSystemEntries(src);
                for (int i=0; i < filesOrDirsArray.Length; i++)
				{
                    if (Directory.Exists(filesOrDirsArray[i]))
                        InternalCopyDirectory(filesOrDirsArray[i], dst +Path.GetFileName(filesOrDirsArray[i]), aMaxCount, ref aCounter);
                    else
                    {
                        // The counter is raised and the event sent before the copy, so the
                        // reported file is the one about to be copied.
                        aCounter ++;
                        if (evUpdateFileCopy != null)
                            evUpdateFileCopy(this, new ProgressBarInfoEventArgs(Path.GetFileName(filesOrDirsArray[i]), aCounter, aMaxCount));
                        // With OverWriteMode false an existing target file makes File.Copy throw
                        // an IOException.
                        File.Copy(filesOrDirsArray[i], 
                                  dst +Path.GetFileName(filesOrDirsArray[i]), 
                                  m_OverWriteMode);
                    }
				}
			} 
			catch(IOException ) 
			{
				throw;
			}
		}

		/// <summary>
		/// Folders that cannot be read are skipped silently, so the count can be lower than the
		/// files copied.
		/// </summary>
		public int CountDirFiles(string sDir)
        {
			int maxCount = 0;
			InternalCountDirFiles(sDir, ref maxCount);
			return maxCount;
		}

        /// <summary>
        /// Wrapper routine to get a count of number of files
        /// of each subdirectory... slow... but useful when 
        /// copying files...
        /// </summary>
        /// <param name="sDir"></param>
        /// <param name="aCount"></param>
        public void InternalCountDirFiles(string sDir, ref int aCount)
        { 
            string[] FilesOrDirsArray;
			try
			{
                FilesOrDirsArray = Directory.GetFileSystemEntries(sDir);
				for (int i=0; i < FilesOrDirsArray.Length; i++)
				{
					// For each FILE file in current directory, add to our collection list
                    if (Directory.Exists(FilesOrDirsArray[i]))
                        InternalCountDirFiles(FilesOrDirsArray[i], ref aCount);
                    else
                        aCount ++;
				}
			}
			catch(Exception)
			{ 
			}
		}

        /// <summary>
        /// Iterative virtual "recursive" run through of directories
        /// and subfiles. Useful for searching and add found files
        /// to a "found-files" list.
        /// </summary>
        /// <param name="sDir"></param>
        /// <param name="files"></param>
        private void DirSearch(string sDir, ref System.Collections.Generic.List<string> files)
        {
            // Only files in subfolders are collected; files directly in sDir are not added.
            try
            {
                foreach (string f in Directory.GetDirectories(sDir))
                {
                    foreach (string fileInDirectory in Directory.GetFiles(f, "*.*"))
                    {
                        files.Add(fileInDirectory);
                    }
                    DirSearch(f, ref files);
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }
    }
}
