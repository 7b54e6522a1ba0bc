/*
 * Stores eight connection and program settings in a file as one DES-encrypted line, and reads them
 * back into the caller's variables. Save_Setting joins the values into "Name=value;" pairs and
 * passes the text to EncryptTextToFile. load_setting gets the first decrypted line from
 * DecryptTextFromFile, splits it back into names and values, and fills its ref arguments. Both
 * directions use the class's Deskey and IV, so a file can only be read back with the same pair it
 * was written with.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace Eltavik
{
    class Crypt
    {
        /// <summary>
        /// Shared by Save_Setting and load_setting; changing either value makes previously written
        /// settings files unreadable.
        /// </summary>
        private byte[] Deskey = ASCIIEncoding.ASCII.GetBytes("<DESKEY>");
        private byte[] IV = ASCIIEncoding.ASCII.GetBytes("<IV_VALUE>");

        public void Save_Setting(string Filename, 
                                String Hostname, 
                                String PortNr, 
                                String SQLPath, 
                                String SQLUser, 
                                String SQLPass,
                                String lang,
                                String id,
                                String debuglevel)
        {
            StringBuilder sb = new StringBuilder();
            // A ';' inside a value is written twice, so that it doesn't end the pair.
            sb.Append("SQLServer=" + Hostname.Replace(";", ";;") + ";");
            sb.Append("SQLPort=" + PortNr.Replace(";", ";;") + ";");
            sb.Append("SQLPath=" + SQLPath.Replace(";", ";;") + ";");
            sb.Append("SQLUser=" + SQLUser.Replace(";", ";;") + ";");
            sb.Append("SQLPassword=" + SQLPass.Replace(";", ";;") + ";");
            sb.Append("LANG=" + lang + ";");
            sb.Append("ID=" + id + ";");
            sb.Append("DEBUG=" + debuglevel + ";");
            // For Hostname "db;1" and PortNr "1433" the text begins
            // "SQLServer=db;;1;SQLPort=1433;". load_setting matches pairs by name, so their order
            // here doesn't matter to it.
            EncryptTextToFile(sb.ToString(), Filename, Deskey, IV);
        }

        /// <summary>
        /// Overwrites FileName, because FileMode.Create truncates an existing file. WriteLine ends
        /// Data with a line terminator, and DecryptTextFromFile reads up to it. Only cryptographic
        /// and access errors are caught and printed. Other exceptions, such as a missing directory,
        /// reach the caller.
        /// </summary>
        public static void EncryptTextToFile(string Data, string FileName, byte[] Key, byte[] IV)
        {
            try
            {
                // Create or open the specified file.
                FileStream fStream = File.Open(FileName, System.IO.FileMode.Create);
                
                // Create a new DES crypto object.
                DES des = DES.Create();

                // Create a CryptoStream using the FileStream 
                // and the passed key and initialization vector (IV).
                CryptoStream cStream = new CryptoStream(fStream,
                    des.CreateEncryptor(Key, IV),
                    CryptoStreamMode.Write);

                // Create a StreamWriter using the CryptoStream.
                StreamWriter sWriter = new StreamWriter(cStream);

                // Write the data to the stream 
                // to encrypt it.
                sWriter.WriteLine(Data);

                // Close the streams and
                // close the file.
                sWriter.Close();
                // The writer is closed before the CryptoStream. Closing it flushes its buffered
                // text through the encryptor before the final padded block is written.
                cStream.Close();
                fStream.Close();
            }
            catch (CryptographicException e)
            {
                // The error is only printed, and Save_Setting returns normally.
                Console.WriteLine("A Cryptographic error occurred: {0}", e.Message);
            }
            catch (UnauthorizedAccessException e)
            {
                Console.WriteLine("A file error occurred: {0}", e.Message);
            }
        }

        /// <summary>
        /// Each recognised name sets one bit of i: SQLServer 1, SQLPort 2, SQLPath 4, SQLUser 8,
        /// SQLPassword 16, LANG 32, ID 64, DEBUG 128. The method returns true only when all eight
        /// are found, giving 0xFF. If DEBUG is missing, i stays 127 and the result is false, though
        /// the other seven ref values have already been set. A missing file leaves i at 0 and all
        /// ref arguments unchanged.
        /// </summary>
        public bool load_setting(string Filename,
                                ref String Hostname,
                                ref String PortNr,
                                ref String SQLPath,
                                ref String SQLUser,
                                ref String SQLPass,
                                ref String lang,
                                ref String Id,
                                ref String debuglevel)
        {
            int i = 0;
            if (File.Exists(Filename))
            {
                string st;
                st = DecryptTextFromFile(Filename,
                    Deskey,
                    IV);

                // Starts empty, so a null result from decryption gives a loop with no passes.
                string[] words = new string[0];
                char[] splitter;

                if (st != null)
                {
                    splitter = new char[] { ';' }; // Pairs.

                    // Split string in pairs, ";;" being a ';' of the value, and each pair on its first '='.
                    words = st.Replace(";;", "\0").Split(splitter).SelectMany(pair => pair.Replace('\0', ';').Split(new char[] { '=' }, 2)).ToArray();
                }

                // Names sit at even indexes, with each value at the next one. The bound Length - 1
                // skips a trailing odd element, such as the empty piece after the final ';': the
                // five elements above give passes at ix 0 and 2 only. Unknown names are ignored,
                // and a repeated name keeps its last value.
                for (int ix = 0; ix < (words.Length - 1); ix += 2)
                {
                    string s = words[ix];
                    switch (s)
                    {
                        case "SQLServer":
                            Hostname = words[ix + 1];
                            i |= 1;
                            break;
                        case "SQLPort":
                            PortNr = words[ix + 1];
                            i |= 2;
                            break;
                        case "SQLPath":
                            SQLPath = words[ix + 1];
                            i |= 4;
                            break;
                        case "SQLUser":
                            SQLUser = words[ix + 1];
                            i |= 8;
                            break;
                        case "SQLPassword":
                            SQLPass = words[ix + 1];
                            i |= 16;
                            break;
                        case "LANG":
                            lang = words[ix + 1];
                            i |= 32;
                            break;
                        case "ID":
                            Id = words[ix + 1];
                            i |= 64;
                            break;
                        case "DEBUG":
                            debuglevel = words[ix + 1];
                            i |= 128;
                            break;
                    }
                }
            }
            if (i != 0xFF) return false;
            return true;
        }

        /// <summary>
        /// Returns the first decrypted line, or null on cryptographic or access errors.
        /// load_setting treats null like an empty file. OpenOrCreate would create an empty file,
        /// but load_setting only calls this after File.Exists.
        /// </summary>
        public static string DecryptTextFromFile(string FileName,
                                                 byte[] Key,
                                                 byte[] IV)
        {
            FileStream fStream = null;
            try
            {
                // Create or open the specified file. 
                fStream = File.Open(FileName, System.IO.FileMode.OpenOrCreate);
                // Create a new DES crypto object.
                DES des = DES.Create();

                // Create a CryptoStream using the FileStream 
                // and the passed key and initialization vector (IV).
                CryptoStream cStream = new CryptoStream(fStream,
                    des.CreateDecryptor(Key, IV),
                    CryptoStreamMode.Read);

                // Create a StreamReader using the CryptoStream.
                StreamReader sReader = new StreamReader(cStream);

                // Read the data from the stream 
                // to decrypt it.
                string val = sReader.ReadLine();

                // Close the streams and
                // close the file.
                sReader.Close();
                cStream.Close();
                fStream.Close();


                return val;
            }
            catch (CryptographicException e)
            {
                Console.WriteLine("A Cryptographic error occurred: {0}", e.Message);
                return null;
            }
            catch (UnauthorizedAccessException e)
            {
                Console.WriteLine("A file error occurred: {0}", e.Message);
                return null;
            }
            finally
            {
                // The file is closed also when decrypting fails.
                if (fStream != null) fStream.Close();
            }
        }
    }
}
