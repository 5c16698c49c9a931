/*
 * Reads the database settings file and writes JSON files under the resource folder with
 * Newtonsoft.Json. LoadDBJSONData returns null only when an error escapes its inner handlers.
 * SaveData writes the whole file before its first await, so the file is complete when control
 * returns to the caller.
 */
using System;
using System.Linq;
using CitizenFX.Core;
using System.IO;
using CitizenFX.Core.Native;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

namespace server
{
    class SaveLoad : BaseScript
    {
        /// <summary>
        /// A missing file leaves text empty, and that empty text is still passed to
        /// deserialization. A failed read or parse is logged, and when parsing throws, the new
        /// empty DBJSON is returned instead.
        /// </summary>
        public DBJSON LoadDBJSONData(string path, string file)
        {
            DBJSON data = new DBJSON();

            try
            {
                string fullpath = Path.Combine(path, file);
                string text = "";
                if (File.Exists(fullpath))
                {
                    Debug.WriteLine("LoadData: file found from: " + fullpath);
                    try
                    {
                        using (FileStream stream = new FileStream(fullpath, FileMode.Open))
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            text = reader.ReadToEnd();
                        }
                    }
                    catch
                    {
                        Debug.WriteLine("GetSavedData: failed to read file" + file);
                    }
                }

                try
                {
                    data = JsonConvert.DeserializeObject<DBJSON>(text);
                }
                catch(Exception e)
                {
                    Debug.WriteLine("LoadData: Can't convert json file to ShopJson.");
                    Debug.WriteLine(e.ToString());
                }
                return data;
            }
            catch
            {
                Debug.WriteLine("LoadData: Failed to read saved data.");
                return null;
            }

        }

        public async void SaveData(string path, string file, dynamic data)
        {                
            string fullpath = Path.Combine(path, file);
            // Formatting.None writes compact single-line JSON, and FileMode.Create below truncates
            // any existing file first.
            dynamic dataToSave = JsonConvert.SerializeObject(data, Formatting.None);
            
            using (var stream = new FileStream(fullpath, FileMode.Create,
           FileAccess.Write, FileShare.Write))
            {
                using (var writer = new StreamWriter(stream))
                {
                    writer.Write(dataToSave);
                }
            }

            await Delay(3000);
        }
    }
}
