/*
 * File-system helpers that collect file and folder names into caller lists and return how many
 * were added, plus small whole-file read, write and copy routines. The recursive walks descend
 * through DirectoryInfo. The string-path overloads wrap them and turn failures into a zero count
 * or false instead of exceptions. Streams are closed through IOUtil.CloseQuietly.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CommUtil
{
  public class FileUtil
  {
    /// <summary>
    /// Adds files matching searchPattern in di, then recursively in every subfolder, and returns
    /// the count added. A subfolder whose listing fails with UnauthorizedAccessException is skipped
    /// along with its subtree. Other errors, and any error on di itself, propagate.
    /// </summary>
    public static int GetAllFiles(DirectoryInfo di, String searchPattern, List<String> myFiles)
    {
      int index = 0;

      foreach (FileInfo fi in di.GetFiles(searchPattern))
      {
        index++;
        myFiles.Add(fi.FullName);
      }


      foreach (DirectoryInfo d in di.GetDirectories())
      {
        try
        {
          index += GetAllFiles(d, searchPattern, myFiles);
        }
        catch (UnauthorizedAccessException) { }
      }

      return index;
    }

    public static int GetAllFiles(String dirName, String searchPattern, List<String> myFiles)
    {
      int ret = 0;

      try
      {
        // Any exception yields 0, but paths added before the failure stay in myFiles.
        ret = FileUtil.GetAllFiles(new DirectoryInfo(dirName), searchPattern, myFiles);
      }
      catch (Exception) { }
      
      return ret;
    }

    /// <summary>
    /// The "*" pattern matches every file.
    /// </summary>
    public static int GetAllFiles(String dirName, List<String> myFiles)
    {
      return GetAllFiles(dirName, "*", myFiles);
    }


    /// <summary>
    /// Lists only di itself, without descending into subfolders.
    /// </summary>
    public static int GetFiles(DirectoryInfo di, String searchPattern, List<String> myFiles)
    {
      int index = 0;

      foreach (FileInfo fi in di.GetFiles(searchPattern))
      {
        index++;
        myFiles.Add(fi.FullName);
      }

      return index;
    }
    

    public static int GetAllDirectories(String srcPath, List<DirectoryInfo> myDirs)
    {
      return GetAllDirectories(new DirectoryInfo(srcPath), myDirs);
    }

    /// <summary>
    /// Pre-order: each folder is added before its descendants, and the return value counts all
    /// folders below srcDi. Errors propagate to the caller.
    /// </summary>
    public static int GetAllDirectories(DirectoryInfo srcDi, List<DirectoryInfo> myDirs)
    {
      int index = 0;
      DirectoryInfo[] allDir = srcDi.GetDirectories();

      index += allDir.Length;

      foreach (DirectoryInfo di in allDir)
      {
        myDirs.Add(di);
        index += GetAllDirectories(di, myDirs);
      }

      return index;
    }

    /// <summary>
    /// Looks only at the direct children of srcPath for a folder named searchName, so the result is
    /// 0 or 1 and at most one path is added. myDirs may be null to test existence only. With
    /// isIgnoreCase, both names are lowercased before comparing. Null or empty arguments and any
    /// file-system error give 0.
    /// </summary>
    public static int GetDirectories(String srcPath, String searchName, Boolean isIgnoreCase, List<String> myDirs)
    {
      int ret = 0;

      if (StringUtil.IsStrNull(srcPath) || StringUtil.IsStrNull(searchName))
      {
        return ret;
      }

      if (isIgnoreCase)
      {
        searchName = searchName.ToLower();
      }

      try
      {
        DirectoryInfo di = new DirectoryInfo(srcPath);
        foreach (DirectoryInfo item in di.GetDirectories())
        {
          if (isIgnoreCase)
          {
            if (searchName.Equals(item.Name.ToLower()))
            {
              ret++;
              if (myDirs == null)
              {
                break;
              }
              myDirs.Add(item.FullName);
              break;
            }
          }
          else
          {
            if (searchName.Equals(item.Name))
            {
              ret++;
              if (myDirs == null)
              {
                break;
              }
              myDirs.Add(item.FullName);
              break;
            }
          }
        } //foreach (DirectoryInfo item in di.GetDirectories())
      }
      catch (Exception) { }

      return ret;
    }

    /// <summary>
    /// outPath is the matching folder's full path, or "" when none is found.
    /// </summary>
    public static Boolean IsContainSubDir(String srcPath, String searchName, Boolean isIgnoreCase, out String outPath)
    {
      Boolean ret = false;
      List<String> myDirs = new List<String>();
      outPath = "";

      if (GetDirectories(srcPath, searchName, isIgnoreCase, myDirs) > 0)
      {
        outPath = myDirs[0];
        ret = true;
      }

      return ret;
    }   

    /// <summary>
    /// Returns the last path segment via DirectoryInfo.Name, or "" if DirectoryInfo rejects the
    /// path.
    /// </summary>
    public static String GetDirName(String path)
    {
      String ret = "";

      try
      {
        ret = new DirectoryInfo(path).Name;
      }
      catch (Exception)
      {
      }

      return ret;
    }

    /// <summary>
    /// Copies a file without its leading header bytes.
    /// </summary>
    /// <param name="src">Original file,</param>
    /// <param name="dest">Result file</param>
    /// <param name="headerSize">Header size to remove</param>
    public static Boolean RemoveHeaderFile(String src, String dest, int headerSize)
    {
      // Example: a 10-byte file with headerSize 4 produces a 6-byte copy. dest is created or
      // truncated before the length check. So when the source isn't longer than the header, the
      // result is an empty dest and false.
      Boolean ret = false;

      if (StringUtil.IsStrNull(src) || StringUtil.IsStrNull(dest) || headerSize < 0)
      {
        return ret;
      }

      FileStream oriFs = null;
      FileStream newFs = null;
      int bufLen = 1024 * 4;
      byte[] buf = new byte[bufLen];
      int size = 0;

      try
      {
        oriFs = new FileStream(src, FileMode.Open, FileAccess.Read);
        newFs = new FileStream(dest, FileMode.Create);

        if (oriFs.Length > headerSize)
        {
          oriFs.Seek(headerSize, SeekOrigin.Begin);

          while (true)
          {
            // Copies in 4 KB chunks until Read returns 0.
            size = oriFs.Read(buf, 0, bufLen);
            if (size <= 0)
            {
              break;
            }

            newFs.Write(buf, 0, size);
          }

          ret = true;
        }//if (oriFs.Length > headerSize)
      }//try
      catch (Exception) {}

      // Both streams are closed after success or failure.
      IOUtil.CloseQuietly(oriFs);
      IOUtil.CloseQuietly(newFs);

      return ret;
    }

    /// <summary>
    /// Writes a string into a file.
    /// </summary>
    /// <param name="content">content will be put into file with UTF8 code type.</param>
    public static Boolean SaveStringToFile(String filename, String content)
    {
      // FileMode.Create overwrites an existing file. Null or empty content leaves the file empty
      // and still returns true. A StreamWriter without an explicit encoding writes UTF-8 without a
      // byte-order mark.
      Boolean ret = false;
      StreamWriter myStreamWriter = null;
      try
      {
        myStreamWriter = new StreamWriter(new FileStream(filename, FileMode.Create));
        if (!StringUtil.IsStrNull(content))
        {
          myStreamWriter.Write(content);
        }
        ret = true;
      }
      catch (Exception ) 
      {
      }
      finally
      {
        IOUtil.CloseQuietly(myStreamWriter);
      }
      return ret;
    }

    /// <summary>
    /// Reads the whole content of a file as a string.
    /// </summary>
    /// <returns>Return with UTF8 coding type</returns>
    public static String GetStringFromFile(String filename)
    {
      // Returns "" when the file can't be opened or read. The buffer is filled by a single Read of
      // the file's length and then decoded as UTF-8.
      String result = "";
      FileStream myStreamRead = null;
      try
      {
        myStreamRead = new FileStream(filename, FileMode.Open, FileAccess.Read);
        byte[] readBuffer = new byte[myStreamRead.Length];
        int readLen = myStreamRead.Read(readBuffer, 0, readBuffer.Length);
        result = System.Text.Encoding.UTF8.GetString(readBuffer);
      }
      catch (Exception ) 
      {
      }

      IOUtil.CloseQuietly(myStreamRead);

      return result;
    }
  }
}
