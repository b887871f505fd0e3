/*
 * Reads and writes encrypted save files as pairs: a main file and a copy whose name adds the
 * character 'b'. save encrypts with a key built from the file name, writes the copy first, then
 * replaces the main file with it. loadAtBinary decrypts the main file; when reading or decrypting
 * fails, it overwrites the main file from the copy and tries once more. load and save layer
 * dictionary serialization on top of these byte methods. Paths get the base path from setup as a
 * prefix, so setup must run before any file access.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using game.util;
using System.Security.Cryptography;

namespace game.save {
    public class SaveSystem {
        /// <summary>
        /// Suffix appended to a save path to name its copy, so "res/1a" pairs with "res/1ab".
        /// </summary>
        private const char SAVE_SUB_EXTENSION = 'b';

		/// <summary>
		/// Results of hasData, chosen by which of the main file and its copy exist with more than
		/// ten bytes.
		/// </summary>
		public enum DataCondition
        {
            kNone,
            kNormal,
            //あったよ。であるがアクセスできない可能性が減るやつ
            kPossibilityError,
            kIllegal
        }

        /// <summary>
        /// ファイルが存在しているかどうか確認する(アクセスできるか不明)
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static DataCondition hasData(string file)
        {
            // Callers pass the full path here, because this method does not prefix the base path
            // as load, save and delete do.
            bool result1 = File.Exists(file);
            bool result2 = File.Exists(file + SAVE_SUB_EXTENSION);

            if (result1)
            {
                var info = new System.IO.FileInfo(file);
                // A file of ten bytes or fewer counts as absent, so a file of exactly 10 bytes
                // yields false.
                result1 = info.Length > 10; //10バイト以上のものならよしとする
            }

            if (result2)
            {
                var info = new System.IO.FileInfo(file + SAVE_SUB_EXTENSION);
                result2 = info.Length > 10;  //10バイト以上のものならよしとする
            }

            if (result1 && result2) return DataCondition.kNormal;  //どっちも持っているのでよし
            if (result2) return DataCondition.kPossibilityError;   //壊れているかもしれないが、予備はある
            if (result1) return DataCondition.kIllegal;              //本体はあるけど予備がない
            return DataCondition.kNone;//どっちもない
        }



		/// <summary>
		/// 指定したファイルから値を取得する
		/// </summary>
		/// <param name="file"></param>
		/// <returns></returns>
		public static Dictionary<string, System.Object> load(string file)
		{
			// Null from loadAtBinary means neither file was found or both attempts failed, and it
			// is passed straight through.
			byte[] bytes = loadAtBinary (file);
			if (bytes == null) return null;

			try {
				using (var stream = new MemoryStream (bytes, false)) {
					using (BinaryReader br = new BinaryReader(stream)) {
						// 完成データ返却
						return Serializer.make (br);
					}
				}
			} catch (System.Exception e) {
				// A failed deserialization is logged and ends in null, so the return value alone
				// does not tell corrupt data from a missing file.
				GC.Collect();
				UnityEngine.Debug.LogWarning(e);
			}

			return null;
		}

        /// <summary>
        /// ファイルからバイナリを取得
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static byte[] loadAtBinary(string file)
        {
            bool isFailed = false;
            // The key is derived before the base path is prepended, so it depends only on the
            // relative name. cryptoKey keeps four characters, so "res/1a" becomes "res/1a0" and
            // then "res/", and every file under res/ shares one key.
            byte[] key = Encoding.UTF8.GetBytes(cryptoKey(file + '0'));
			file = SaveSystem.getPath () + file;

            // With neither file present the method returns null without touching the disk.
            if (!File.Exists(file) && !File.Exists(file + SAVE_SUB_EXTENSION))
                return null;

            // Two attempts: the first reads the main file as it is, and the second reads it after
            // it has been replaced by the copy.
            foreach (int i in Range.each(2))
            {
                long size = 0;
                try
                {
                    // When only the copy exists this branch is skipped. The code below the try
                    // then restores the main file from the copy, and the next pass reads it.
                    if (File.Exists(file))
                    {
                        byte[] data = null;
                        using (MemoryStream ms = new MemoryStream())
                        {
                            try
                            {
                                using (FileStream fs = new FileStream(file, FileMode.Open))
                                {
                                    int length;
                                    byte[] bytes = new byte[1024];
                                    do
                                    {
                                        length = fs.Read(bytes, 0, bytes.Length);
                                        if (length > 0) ms.Write(bytes, 0, length);
                                    } while (length > 0);
                                }

                                data = ms.ToArray();
                            }
                            catch
                            {
                                // Records how many bytes were read before the failure for the log
                                // below, then rethrows to the outer handler.
                                size = ms.Length;
                                throw;
                            }
                        }

                        if (data != null)
                        {
                            BinaryConverter convertor = new BinaryConverter();
                            convertor.setEnvironment(key, null);
                            // Decryption uses the same key as save, and the first success returns
                            // the decrypted bytes to the caller.
                            return convertor.revert(data);
                        }
                    }
                }
                catch (System.Exception e)
                {
                    UnityEngine.Debug.LogError("File Size:" + size + "\n" + e);
                }

                //おかしかったらサブファイル(xx.savb)から復帰する
                //1/3でなくなっていたファイルを無くすのでここはリカバリとは呼べない

                //最初のバイナリが壊れていたら元ファイルを消す
                File.Delete(file);
                // Runs after any read or decrypt failure and also when the main file is missing.
                // File.Copy is outside the try, so if the copy does not exist its exception goes
                // to the caller.
                File.Copy(file + SAVE_SUB_EXTENSION, file, true);//バックアップから復旧させる

                UnityEngine.Debug.LogWarning((i+1) + "回目 失敗");
            }

            //データ破損で消えた可能性があるときはLogの内容で死なせる
            if (isFailed)
                throw new DataCorruptedException("corrupted file");

            //存在しなかったのでとりあえずnullを
            return null;
        }

        /// <summary>
        /// 配列２つを比較して中身が一緒なら真
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        private static bool equalsBytes(byte[] a, byte[] b)
        {
            // Lengths are compared first; equal arrays of any length, including empty ones, return
            // true, and both arrays must be non-null.
            if (a.Length == b.Length)
            {
                for (int i = a.Length - 1; i >= 0; i--)
                    if (a[i] != b[i]) return false;
                return true;
            }
            return false;
        }

		/// <summary>
		/// 指定したファイルに値を保存する
		/// </summary>
		/// <param name="file"></param>
		/// <param name="data"></param>
		public static void save(string file, Dictionary<string, System.Object> data)
        {
			// Serializes the dictionary and hands the bytes to the byte overload.
			save(file, Serializer.make (data));
        }

        public static void save(string file, byte[] data)
        {
            BinaryConverter convertor = new BinaryConverter();
            // Same key derivation as loadAtBinary, computed from the relative name so both sides
            // agree.
            convertor.setEnvironment(Encoding.UTF8.GetBytes(cryptoKey(file + '0')), null);
            data = convertor.convert(data);
			file = SaveSystem.getPath () + file;

			//保存用のファイルを新規作成
            try
            {
                // FileMode.Create truncates an existing copy, so the copy is rewritten in full. On
                // failure the main file is left as it was and isError is set.
                using (FileStream fs = new FileStream(file + SAVE_SUB_EXTENSION, FileMode.Create))
                    fs.Write(data, 0, data.Length);
            }
            catch(System.Exception e)
            {
                isError = true;
                UnityEngine.Debug.LogError(e.ToString());
                return;
            }

            // The main file is removed only after the copy has been written, so the previous main
            // file stays in place for as long as the new copy is incomplete.
            File.Delete(file);

            //新規で保存できたらコピーする
            try
            {
                File.Copy(file + SAVE_SUB_EXTENSION, file, true/*上書き*/);
            }
            catch(System.Exception e)
            {
                isError = true;
                UnityEngine.Debug.LogError(e.ToString());
            }
        }




        /// <summary>
        /// 指定したファイルを削除する
        /// </summary>
        /// <param name="file"></param>
        public static void delete(string file)
        {
			file = SaveSystem.getPath () + file;
            try
            {
                // Each deletion has its own try, so a failure on the main file still lets the copy
                // be removed; errors are dropped silently.
                File.Delete(file);
            }
            catch {}
            try
            {
                File.Delete(file + SAVE_SUB_EXTENSION);
            }
            catch {}
        }




    
        /// <summary>
        /// Set to true by failed saves and by error(); within this class it is never set back to
        /// false.
        /// </summary>
        public static bool isError
        {
            get;
            private set;
        }
        internal static void error() { isError = true; }




        /// <summary>
        /// ストレージの空きに目安値（MB）よりも空きがあるかどうか
        /// </summary>
        public static bool isValidStorage()
        {
            // Default threshold of 1024 * 1024 bytes, that is 1 MiB.
            return isValidStorage(1024 * 1024);
        }
        /// <summary>
        /// ストレージの空きに目安値（MB）よりも空きがあるかどうか
        /// </summary>
        public static bool isValidStorage(long targetSize)
        {
            long freeSpace = 0;
			string root = SaveSystem.getPath ();
			// Before setup runs the base path is empty, and the check is skipped by reporting
			// enough space.
			if (root.Length <= 0) {
				return true;
			}

			using (UnityEngine.AndroidJavaObject statObj = new UnityEngine.AndroidJavaObject("android.os.StatFs", root)) {
				try {
					// Free bytes are available blocks times block size. For example, 1000 blocks
					// of 4096 bytes give 4,096,000, which passes the 1,048,576 default.
					long blocks = statObj.Call <long> ("getAvailableBlocksLong");
					long size = statObj.Call <long> ("getBlockSizeLong");
					freeSpace = blocks * size;
				} catch {
					// If the long-returning StatFs calls throw, the int-returning ones are used
					// instead and widened to long before multiplying.
					long blocks = statObj.Call <int> ("getAvailableBlocks");
					long size = statObj.Call <int> ("getBlockSize");
					freeSpace = blocks * size;
				}
			}

            // Strict comparison: exactly targetSize free bytes counts as too little.
            return freeSpace > targetSize;
        }




        /// <summary>
        /// Empty until setup runs; file paths are built by plain concatenation with this prefix.
        /// </summary>
        private static string basePath = string.Empty;
        public static string getPath () { return basePath; }
        public static void setup()
        {
            basePath = UnityEngine.Application.persistentDataPath;

            // The res directory is created only when it is absent and is then passed to
            // setNoBackup.
            if(!Directory.Exists(getPath() + "res"))
            {
                Directory.CreateDirectory(getPath() + "res");
                setNoBackup(getPath() + "res");
            }
        }



        /// <summary>
        /// 暗号化キーを作る
        /// ファイル名を暗号化キーにくっつける（Publicなファイル名なので防御にはならないがしないよりまし）
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        private  static string cryptoKey(string file)
        {
            //4字を超えるなら短くしてあげる
            if (file.Length > 4) file = file.Substring(0, 4);
            // Only the first four characters of the name are appended to a fixed prefix. "mt"
            // becomes "mt0", which is short enough to keep whole.
            return "CRYPTO_KEY_PLACEHOLDER" + file;
        }



        /// <summary>
        /// バックアップ対象から外す
        /// </summary>
        /// <param name="path"></param>
        private static void setNoBackupImpl(string path)
        {

        }public static void setNoBackup(string path)
        {
            
        }
    }
}
