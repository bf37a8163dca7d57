/*
 * Runs the application update through one lazily created instance: RunUpdate empties the temp
 * update folder, copies the app's Update folder into it and launches the setup program from that
 * copy. While the isUpdating flag is set, another call returns true at once without doing
 * anything. Any exception during copying or launching becomes a false result instead of
 * propagating.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace IxroVex.Utils {

/// <summary>
/// Copies the app's Update folder to %TEMP%\TormeraUpdate and starts TormeraSetup.exe from there.
/// The setup gets the app directory through -update, so it runs from outside the folder it is
/// given.
/// </summary>
public class EasyUpdateHelper
{
    static EasyUpdateHelper instance = null;

    private bool isUpdating = false;

    /// <summary>
    /// Created on first access and reused afterwards.
    /// </summary>
    public static EasyUpdateHelper Instance
    {
        get
        {
            if ( instance == null )
            {
                instance = new EasyUpdateHelper();
            }

            return instance;
        }
    }

    private EasyUpdateHelper()
    {
    }

    public bool RunUpdate()
    {
        // Starts true, so a call skipped by the isUpdating check reports success.
        bool successfullyUpdated = true;
        if ( !isUpdating)
        {
            isUpdating = true;

            try
            {
                string myTempFolder = GetTempFolderForUpdate();
                EnsureEmptyFolder(myTempFolder);

                BelsaTra.Utils.GenUtils.XCopy(
                        Path.Combine(
                                BelsaTra.Utils.GenUtils.GetAppDir(),
                                "Update" )
                        , myTempFolder );

                successfullyUpdated = StartUpdateProcess( myTempFolder );
            }
            catch ( Exception )
            {
                successfullyUpdated = false;
            }

            isUpdating = false;
        }

        return successfullyUpdated;
    }

    private string GetTempFolderForUpdate()
    {
        return Path.Combine(
                Path.GetTempPath(),
                "TormeraUpdate");
    }

    /// <summary>
    /// Deleting and recreating keeps files from an earlier update out of the copy; errors are
    /// swallowed, and the copy then runs against whatever state the folder is in.
    /// </summary>
    private void EnsureEmptyFolder( string folder )
    {
        try
        {
            if ( Directory.Exists( folder ) )
            {
                Directory.Delete(folder, true); // recursive
            }

            Directory.CreateDirectory( folder );
        }
        catch ( Exception )
        {
        }


    }

	private bool StartUpdateProcess( string myTempFolder )
	{
        try
        {
            Process processTormera = new Process();
            // The app directory is quoted so a path with spaces arrives as one argument, e.g.
            // -update:"C:\Program Files\App".
            processTormera.StartInfo.Arguments =
                                string.Format(
                                    "-update:\"{0}\"",
                                    BelsaTra.Utils.GenUtils.GetAppDir() );
            processTormera.StartInfo.FileName = Path.Combine( myTempFolder,
                                                              "TormeraSetup.exe" );
            processTormera.StartInfo.WorkingDirectory = myTempFolder;
            // Process.Start returns false when no new process was started, and RunUpdate passes
            // that on.
            return processTormera.Start();
        }
        catch (Exception)
        {
            return false;
        }
	}


}

}
