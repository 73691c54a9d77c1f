/*
 * Lists files and folders on disk into caller-supplied lists. An instance remembers one folder
 * path, starting at the application's startup folder, and GetFileList returns that folder's file
 * names relative to it. The static methods work on any path. GetSubFilesList first collects
 * non-hidden folders with GetSubDirectoryList, then gathers files of the wanted extensions from
 * each with GetAssignFiles. A file-dialog helper returns a chosen path.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace CommUtil
{
  public class DirectoryTool
  {
    private String mPath;

    #region Constructors

    public DirectoryTool()
    {
      Init(Application.StartupPath);
    }

    public DirectoryTool(String inPath)
    {
      Init(inPath);
    }

    private void Init(String inPath)
    {
      SetDirctoryPath(inPath);
    }

    #endregion Constructors

    /// <summary>
    /// Input rejected by StringUtil.IsStrNull is ignored and the previous path stays.
    /// </summary>
    public void SetDirctoryPath(String inPath)
    {
      if (!StringUtil.IsStrNull(inPath))
      {
        mPath = inPath;
      }
    }

    /// <summary>
    /// The list is cleared first, so on a read failure it is left empty. Only files directly in
    /// mPath are listed.
    /// </summary>
    public void GetFileList(ArrayList ioFileList, Boolean FirstNameOnly)
    {
      if (ioFileList != null)
      {
        ioFileList.Clear();
      }

      String[] FileNameList = null;
      try
      {
        FileNameList = Directory.GetFiles(mPath);
      }
      catch (Exception)
      {
        return;
      }

      foreach (String ss in FileNameList)
      {
        //取檔名
        String sTmpName = ss.Replace(mPath, null);
        // Every occurrence of mPath in the full path is removed. A path without a trailing
        // separator therefore leaves one in front: "C:\data" and "C:\data\a.txt" give "\a.txt".
        // With FirstNameOnly, the name is cut at the first Dot-setting separator and only the part
        // before it is kept.
        if (FirstNameOnly)
        {
          String[] ssp = sTmpName.Split(Properties.UtilSettings.Default.Dot);
          ioFileList.Add(ssp[0]);
        }
        else
        {
          ioFileList.Add(sTmpName);
        }
      }
    }

    public void GetFileList(ArrayList ioFileList)
    {
      GetFileList(ioFileList, false);
    }

    /// <summary>
    /// Appends (never clears) the full paths of files directly in inPath. With no types, every file
    /// is added. Otherwise the text after the last Dot separator is lowercased and compared to each
    /// type, so types must be given in lowercase without the separator: "Photo.JPG" matches "jpg"
    /// but never "JPG". Names with no separator are skipped when types are given.
    /// </summary>
    public static void GetAssignFiles(String inPath, ArrayList ioFileList, params String[] inFileType)
    {
      if (!StringUtil.IsStrNull(inPath))
      {
        if (Directory.Exists(inPath))
        {
          String[] FileNameList = null;
          try
          {
            FileNameList = Directory.GetFiles(inPath);
          }
          catch (Exception)
          {
            return;
          }

          if (FileNameList != null)
          {
            foreach (String ss in FileNameList)
            {
              if (inFileType == null || inFileType.Length == 0)
              {
                ioFileList.Add(ss);
              }
              else
              {
                String[] tmp = ss.Replace(inPath, null).Split(Properties.UtilSettings.Default.Dot);
                if (tmp.Length > 1)
                {
                  String ext = tmp[tmp.Length - 1].ToLower();
                  foreach (String s in inFileType)
                  {
                    if (s.CompareTo(ext) == 0)
                    {
                      ioFileList.Add(ss);
                      break;
                    }
                  }
                }
              }
            }
          }
        }//if (Directory.Exists(inPath))
      }
    }

    /// <summary>
    /// Post-order: non-hidden subfolders are added before inPath itself, so the deepest folders
    /// come first and inPath comes last. A path already in the list is skipped along with its
    /// subtree. A folder whose children can't be read is left out entirely. inPath is added even
    /// when it is hidden.
    /// </summary>
    public static void GetSubDirectoryList(String inPath, IList ioSubDirectoryList)
    {
      if (!StringUtil.IsStrNull(inPath))
      {
        if (ioSubDirectoryList != null)
        {
          if (Directory.Exists(inPath))
          {
            if (!ioSubDirectoryList.Contains(inPath))
            {
              String[] subPathList = null;
              try
              {
                subPathList = Directory.GetDirectories(inPath);
              }
              catch (Exception)
              {
                return;
              }

              if (subPathList != null)
              {
                foreach (String item in subPathList)
                {
                  DirectoryInfo dInfo = new DirectoryInfo(item);
                  if ((dInfo.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                  {
                    GetSubDirectoryList(item, ioSubDirectoryList);
                  }
                }
              }

              ioSubDirectoryList.Add(inPath);
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns null for a missing or empty path. Otherwise it returns a new list of matching files
    /// from inPath and every non-hidden folder below it, in the folder order GetSubDirectoryList
    /// produced.
    /// </summary>
    public static ArrayList GetSubFilesList(String inPath, params String[] inFileType)
    {
      ArrayList result = null;

      if (StringUtil.IsStrNull(inPath) || !Directory.Exists(inPath))
      {
        return result;
      }

      ArrayList subPathList = new ArrayList();

      GetSubDirectoryList(inPath, subPathList);

      result = new ArrayList();

      foreach (String path in subPathList)
      {
        GetAssignFiles(path, result, inFileType);
      }

      return result;
    }


    /// <summary>
    /// Returns the chosen file's full path, or "" when the dialog is cancelled. FilterIndex is
    /// 1-based, so the first filter is preselected. RestoreDirectory puts the current directory
    /// back after the dialog closes.
    /// </summary>
    public static String GetFileDialogString(String initDir, String filterStr)
    {
      OpenFileDialog openFileDialog1 = new OpenFileDialog();

      openFileDialog1.InitialDirectory = initDir;
      openFileDialog1.Filter = filterStr;
      openFileDialog1.FilterIndex = 1;
      openFileDialog1.RestoreDirectory = true;

      String filePath = "";
      if (openFileDialog1.ShowDialog() == DialogResult.OK)
      {
        filePath = openFileDialog1.FileName;
      }

      return filePath;
    }

  }
}
