/*
 * Reads the logged-on user's thumbnailPhoto from Active Directory and sets it as their Windows
 * account picture. Main parses the switches into Settings first, then checks the OS major version,
 * looks up the user's distinguished name, reads the photo bytes, saves them as a temporary BMP and
 * passes that path to SetUserTile. If there is no photo and the default switch was given,
 * default.bmp is used instead. Exit code 1 means the OS is too old and 2 means an exception was
 * caught.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace LorveRix.uapman
{
    class Program
    {
        [STAThread]
        static internal void Main(string[] args)
        {
            try
            {
                // This runs first because ConsoleLogEnabled and SetDefaultPicture are read by
                // every later step.
                ParseArguments(args);

                if (!OperatingSystem.CheckMinVersion())
                {
                    Console.WriteLine("OS Version is below Major Version {0}. Exiting.", Settings.MinMajorVersion);
                    // Exit code 1 is used only for a major version below Settings.MinMajorVersion,
                    // which is 6 by default.
                    Environment.Exit(1);
                }

                if (Settings.ConsoleLogEnabled)
                {
                    Console.WriteLine(@"Retrieving Active Directory DN for User " + Environment.UserDomainName + @"\" + Environment.UserName);
                }

                //get the Distinguished Name from Active Directory based on the current Domain & logged on username.
                string objectDn = ActiveDirectory.GetObjectDistinguishedName(ObjectClass.User, ReturnType.DistinguishedName, Environment.UserName, Environment.UserDomainName);

                if (Settings.ConsoleLogEnabled)
                {
                    Console.WriteLine("Retrieving Photo from Active Directory");
                }

                //Get the byte stream (if any) from the specified objectDN
                byte[] objAttrByteStream = ActiveDirectory.AttributeValuesByteStream("thumbnailPhoto", objectDn);

                //Check that there is a value for the byte stream.
                //If it is empty, then there is no value in the attrbute.
                if ((objAttrByteStream != null) && (objAttrByteStream.Length > 0))
                {
                    if (Settings.ConsoleLogEnabled)
                    {
                        Console.WriteLine("Found photo. Trying to insert as Account Picture...");
                    }

                    //Set the file path here, where the photo will be cached locally so
                    //that we can insert it into the Account Pictures.
                    //THIS will be a temp file on their OS
                    string filePath = Path.GetTempFileName();
                    try
                    {
                        using (System.Drawing.Image image = ImageConverters.ConvertByteArrayToImage(objAttrByteStream))
                        {
                            // The bytes are re-encoded as BMP even though the name from
                            // GetTempFileName ends in .tmp, because Save uses the given format and
                            // ignores the extension.
                            image.Save(filePath, System.Drawing.Imaging.ImageFormat.Bmp);
                        }
                        int adPhotoResult = UserAccountPicture.SetUserTile(Environment.UserDomainName + "\\" + Environment.UserName, 0, filePath);
                        if (Settings.ConsoleLogEnabled)
                        {
                            Console.WriteLine("Result: " + adPhotoResult);
                        }
                    }
                    finally
                    {
                        // The temp file is deleted after SetUserTile returns, and also when anything
                        // above throws.
                        File.Delete(filePath);
                    }
                }
                else
                {
                    if (Settings.ConsoleLogEnabled)
                    {
                        Console.WriteLine("No photo found.");
                    }
                    if (Settings.SetDefaultPicture)
                    {
                        // This message is written even when verbose logging is off.
                        Console.WriteLine("Trying to insert default picture as Account Picture...");
                        // The relative name is resolved against the current working directory, not
                        // the folder of the executable.
                        if (File.Exists("default.bmp"))
                        {
                            int defaultPhotoResult = UserAccountPicture.SetUserTile(Environment.UserDomainName + "\\" + Environment.UserName, 0, "default.bmp");
                            if (Settings.ConsoleLogEnabled)
                            {
                                Console.WriteLine("Result: " + defaultPhotoResult);
                            }
                        }
                        else
                        {
                            if (Settings.ConsoleLogEnabled) { Console.WriteLine("Default picture not found. Exiting."); }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure ends here, including the NullReferenceException thrown when the user
                // is not found in the directory. Without verbose mode the program exits with code
                // 2 and prints nothing.
                if(Settings.ConsoleLogEnabled) { Console.WriteLine("Error Occured:" + ex); }
                Environment.Exit(2);
            }
        }

        static internal void ParseArguments(string[] args)
        {
            // Switches are applied in order; unknown arguments are ignored, and a repeated switch
            // only sets the same flag again.
            foreach (var arg in args)
            {
                ParseSingleArgument(arg);
            }
        }

        static internal void ParseSingleArgument(string arg)
        {
            // The name must follow one of the prefixes -, --, / or /:, so "--v", "/verbose" and
            // "/:d" match. Matching is case-sensitive, so "/V" is ignored.
            Regex verboseRegex = new Regex(@"^(-|--|/|/:)(verbose|v)$");
            Regex defaultRegex = new Regex(@"^(-|--|/|/:)(default|d|setdefault)$");

            Match verboseMatch = verboseRegex.Match(arg);
            Match defaultMatch = defaultRegex.Match(arg);
            
            if (verboseMatch.Success)
            {
                Settings.ConsoleLogEnabled = true;
            }
            else if (defaultMatch.Success)
            {
                Settings.SetDefaultPicture = true;
            }
        }
    }
}
