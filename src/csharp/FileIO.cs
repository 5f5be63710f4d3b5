/*
 * Saves and loads a player's progress as one XML document, which can be encrypted with Rijndael
 * using a 256-bit key in CBC mode. ShadowPlayerData holds scalar settings and counters plus lists
 * of ShadowItemData and ShadowProductData. writeData turns them into attributes and child elements
 * of a single data element, and readData rebuilds them by walking the parsed elements in document
 * order. Key material comes from the static Pass, SaltKey and VIKey fields, which every call
 * shares, so a file decrypts correctly only while they match the values used to write it. If the
 * main file fails to load, readData tries a backup path once, then falls back to a fresh default
 * object.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace GRExt
{
	/// <summary>
	/// In-memory save state. The field initializers are the values a new player starts with, and
	/// readData returns exactly these values when neither the main file nor the backup can be
	/// loaded.
	/// </summary>
	public class ShadowPlayerData
	{
		public bool IsPro = false;
		public bool TutorialFlag = true;
		
		/// <summary>
		/// Kept as a float but saved and loaded as a whole number, because writeData truncates it;
		/// 812.7 is stored as 812.
		/// </summary>
		public float DistanceRecord = 0;
		
		public int EnergyIntLevel = 1, EnergyAmtLevel = 1;
		public int ShieldIntLevel = 1, ShieldAmtLevel = 1;
		public int MunchIntLevel = 1, WarpDisLevel = 1, JetIntLevel = 1;
		public int SplicerIntLevel = 1;
		
		public int CurrentLevel = 1;
		/// <summary>
		/// Truncated to an int on save, in the same way as DistanceRecord.
		/// </summary>
		public float CurrentDistance = 0;
		
		public int DailyCompleteCount = 0;
		
		public int ShieldCount = 0;
		public int MuncherCount = 0;
		public int PowerCount = 0;
		public int WarpCount = 0;
		public int JetpackCount = 0;
		public int SplicerCount = 0;
		public int JumpCount = 0;
		public int DashCount = 0;
		public int AirdashCount = 0;
		public int DeathCount = 0;
		public int ReviveCount = 0;
		public int RollCount = 0;
		public int GreenHoleCount = 0;
		public int GreenHoleRecord = 0;
		public int CoinCount = 0;
		public int CoinSpent = 0;
		public int DNACount = 0;
		public int DNASpent = 0;
		
		public bool RateFlag = false;
		public bool LikeFlag = false;
		public bool FollowFlag = false;
		public bool FBConnectFlag = false;
		
		/// <summary>
		/// Starts at -1, as ChallengeModifier does, but a file that lacks these attributes loads
		/// them as 0, because Convert.ToInt32 maps a null string to 0.
		/// </summary>
		public int ChallengeID = -1;
		public int ChallengeDay = 0;
		public int ChallengeMonth = 0;
		public int ChallengeCurrentValue = 0;
		public int ChallengeStatus = 0;
		public int ChallengeModifier = -1;
		

		public int SelectedLevel = 0;
		public int SelectedCharacter = 0;
		public int SelectedMuncher = 0;
		public int PrevLevel = 0;
		public int PrevCharacter = 0;
		public int PrevMuncher = 0;

		public bool EnableBGM = true, EnableSFX = true, EnableVibration = true;
		
		/// <summary>
		/// Written with float.ToString and read back through Convert.ToDecimal, and both use the
		/// current culture; the default 48 round-trips as the text 48.
		/// </summary>
		public float SwipeSensitivity = 48;
	
		/// <summary>
		/// Each list is saved as a wrapper element with one child per entry, in list order. On load
		/// each entry is appended in file order, so order and duplicates survive a round trip.
		/// </summary>
		public System.Collections.Generic.List<ShadowItemData> CharacterDatas = new System.Collections.Generic.List<ShadowItemData>();
		public System.Collections.Generic.List<ShadowItemData> MuncherDatas = new System.Collections.Generic.List<ShadowItemData>();
		public System.Collections.Generic.List<ShadowItemData> Achievements = new System.Collections.Generic.List<ShadowItemData>();
		public System.Collections.Generic.List<ShadowItemData> LevelDatas = new System.Collections.Generic.List<ShadowItemData>();
		public System.Collections.Generic.List<ShadowProductData> ProductDatas = new System.Collections.Generic.List<ShadowProductData>();
	}

	/// <summary>
	/// One record type serves characters, munchers, achievements and levels. Flag is saved only for
	/// achievements and levels, so characters and munchers always load with Flag false.
	/// </summary>
	public class ShadowItemData
	{
		public int ID = -1;
		public int Status = 0;	
		public bool Flag = false;
	}

	/// <summary>
	/// A product entry keyed by a string ID. A product element without an id attribute loads with
	/// ID null, not with the empty-string default.
	/// </summary>
	public class ShadowProductData
	{
		public string ID = "";
		public bool Flag = false;
	}
	
	/// <summary>
	/// Has only static members. Every cipher call reads the mutable static key fields below, so
	/// changing those fields affects every later save and load.
	/// </summary>
	public class FileManager
	{
		/// <summary>
		/// _def_pass is the fallback password, tried when a cipher call that uses Pass throws.
		/// _def_salt and _def_vi only seed SaltKey and VIKey and have no fallback role.
		/// </summary>
		private static string _def_pass = "PASSWORD_PLACEHOLDER";
		private static string _def_salt = "SALT_PLACEHOLDER";
		private static string _def_vi = "IV_PLACEHOLDER16";
		
		/// <summary>
		/// Public and writable. Set these before any read or write, and use the same values for
		/// both. VIKey must encode to exactly 16 ASCII bytes, the cipher block size, or key setup
		/// throws. SaltKey must give at least 8 bytes, or Rfc2898DeriveBytes throws.
		/// </summary>
		public static string Pass = _def_pass;
		public static string SaltKey = _def_salt;
		public static string VIKey = _def_vi;

		/// <summary>
		/// Builds the whole XML tree in memory before the file is opened, so an exception while
		/// building leaves any existing file untouched. Booleans written with ToString come out as
		/// True or False. The bare bool flags on achievements and levels come out as true or false,
		/// and Convert.ToBoolean accepts both forms on read.
		/// </summary>
		public static void writeData(ShadowPlayerData PlayerData, string path, bool isEncrypted)
		{
			// Attribute and element names here must match the ones readData looks up. A name that
			// appears on only one side loads as 0 or false and raises no error.
			XDocument xmlPlayerData =
				new XDocument(
					new XElement("data", 
						new XAttribute("pro", PlayerData.IsPro.ToString()),
						new XAttribute("tflag", PlayerData.TutorialFlag.ToString()),
						new XAttribute("distancerecord", (int)PlayerData.DistanceRecord),
						new XAttribute("energyinterval", PlayerData.EnergyIntLevel),				
						new XAttribute("energyamount", PlayerData.EnergyAmtLevel),
						new XAttribute("shieldamount", PlayerData.ShieldAmtLevel),
						new XAttribute("shieldinterval", PlayerData.ShieldIntLevel),
						new XAttribute("munchinterval", PlayerData.MunchIntLevel),
						new XAttribute("warpdistance", PlayerData.WarpDisLevel),
						new XAttribute("jetinterval", PlayerData.JetIntLevel),
						new XAttribute("splicerinterval", PlayerData.SplicerIntLevel),
						new XAttribute("clevel", PlayerData.CurrentLevel),
						new XAttribute("cdistance", (int)PlayerData.CurrentDistance),
						new XAttribute("dailycomplete", PlayerData.DailyCompleteCount),
				        new XAttribute("shieldcount", PlayerData.ShieldCount),
				        new XAttribute("munchercount", PlayerData.MuncherCount),
				        new XAttribute("powercount", PlayerData.PowerCount),
				        new XAttribute("warpcount", PlayerData.WarpCount),
				        new XAttribute("jetpackcount", PlayerData.JetpackCount),
				        new XAttribute("splicercount", PlayerData.SplicerCount),
				        new XAttribute("jumpcount", PlayerData.JumpCount),
				        new XAttribute("dashcount", PlayerData.DashCount),
				        new XAttribute("airdashcount", PlayerData.AirdashCount),
				        new XAttribute("deathcount", PlayerData.DeathCount),
				        new XAttribute("revivecount", PlayerData.ReviveCount),
				        new XAttribute("rollcount", PlayerData.RollCount),
				        new XAttribute("greenholecount", PlayerData.GreenHoleCount),
				        new XAttribute("greenholerecord", PlayerData.GreenHoleRecord),
				        new XAttribute("coincount", PlayerData.CoinCount),
				        new XAttribute("coinspent", PlayerData.CoinSpent),
				        new XAttribute("dnacount", PlayerData.DNACount),
				        new XAttribute("dnaspent", PlayerData.DNASpent),
						new XAttribute("rateflag", PlayerData.RateFlag.ToString()),
						new XAttribute("likeflag", PlayerData.LikeFlag.ToString()),
						new XAttribute("followflag", PlayerData.FollowFlag.ToString()),
						new XAttribute("fbconnectflag", PlayerData.FBConnectFlag.ToString()),
						new XAttribute("challengeid", PlayerData.ChallengeID),
						new XAttribute("challengeday", PlayerData.ChallengeDay),
						new XAttribute("challengemonth", PlayerData.ChallengeMonth),
						new XAttribute("challengevalue", PlayerData.ChallengeCurrentValue),
						new XAttribute("challengestatus", PlayerData.ChallengeStatus),
						new XAttribute("challengemodifier", PlayerData.ChallengeModifier),
						new XAttribute("selectedlevel", PlayerData.SelectedLevel),
						new XAttribute("selectedcharacter", PlayerData.SelectedCharacter),
						new XAttribute("selectedmuncher", PlayerData.SelectedMuncher),
						new XAttribute("prevlevel", PlayerData.PrevLevel),
						new XAttribute("prevcharacter", PlayerData.PrevCharacter),
						new XAttribute("prevmuncher", PlayerData.PrevMuncher),
						new XAttribute("enablebgm", PlayerData.EnableBGM.ToString()),
						new XAttribute("enablesfx", PlayerData.EnableSFX.ToString()),
						new XAttribute("enablevibration", PlayerData.EnableVibration.ToString()),
						new XAttribute("swipesense", PlayerData.SwipeSensitivity.ToString()),
				        new XElement("characters", 
				             from c in PlayerData.CharacterDatas
				             select new XElement("character",
					                            new XAttribute("id", c.ID),
					                            new XAttribute("status", c.Status)
				                            )
							),
						new XElement("munchers", 
				             from c in PlayerData.MuncherDatas
				             select new XElement("muncher",
					                            new XAttribute("id", c.ID),
					                            new XAttribute("status", c.Status)
				                            )
							),
						new XElement("achievements",
				             from c in PlayerData.Achievements
				             select new XElement("achievement",
					                            new XAttribute("id", c.ID),
					                            new XAttribute("status", c.Status),
					                            new XAttribute("flag", c.Flag)
				                            )
							),
						new XElement("levels",
				             from c in PlayerData.LevelDatas
				             select new XElement("level",
					                            new XAttribute("id", c.ID),
					                            new XAttribute("status", c.Status),
					                            new XAttribute("flag", c.Flag)
				                            )
							),
						new XElement("products", 
				             from c in PlayerData.ProductDatas
				             select new XElement("product",
					                            new XAttribute("id", c.ID),
					                            new XAttribute("flag", c.Flag)
				                            )
							)
					)
				);

			// XDocument.ToString leaves out the XML declaration. GetBytes produces UTF-8 with no
			// byte order mark, which matches the UTF-8 decode in readData.
			byte[] unencrypted = Encoding.UTF8.GetBytes ( xmlPlayerData.ToString() );

			// StreamWriter(path) creates or truncates the file. Only its underlying stream is
			// used, so the bytes are written raw, bypassing the writer's own encoding.
			Stream fs = new StreamWriter(path).BaseStream;

			if(isEncrypted == true)
			{
				// The encrypted output is zero-padded to a multiple of 16 bytes, as set up in
				// encrypt.
				byte[] encryptedContents = Encrypt ( unencrypted );
				fs.Write(encryptedContents, 0, encryptedContents.Length);
			}
			else
			{
				fs.Write(unencrypted, 0, unencrypted.Length);
			}
			
			// Closing the base stream releases the file handle that the StreamWriter opened.
			fs.Close();
		}
		
		/// <summary>
		/// Reads path first. Any exception while opening, decrypting, parsing or converting
		/// abandons that file and retries once with backupPath. If the backup also fails, or no
		/// backup is given, the result is a new default object, so callers always get a non-null
		/// ShadowPlayerData.
		/// </summary>
		public static ShadowPlayerData readData(string path, string backupPath, bool isEncrypted)
		{
			ShadowPlayerData playerData = new ShadowPlayerData();
			
						
			try
			{
				{
					Stream fs = new StreamReader(path).BaseStream;
					// The buffer is sized from the stream length so the whole file is read into
					// one array.
					byte[] fileContents = new byte[fs.Length];
					
					fs.Read(fileContents, 0, fileContents.Length);
					fs.Close();
					
					XDocument xmlPlayerData;
					if(isEncrypted == true)
					{
						byte[] unencrypted = Decrypt ( fileContents );
						// Decryption hands back the zero padding that encrypt added, so trailing
						// NUL characters are trimmed before parsing. For example, a 100-byte
						// document encrypts to 112 bytes, and here it loses the 12 trailing zeros.
						xmlPlayerData = XDocument.Parse (Encoding.UTF8.GetString(unencrypted, 0, unencrypted.Length).TrimEnd('\0'));
					}
					else
					{
						xmlPlayerData = XDocument.Parse (Encoding.UTF8.GetString(fileContents, 0, fileContents.Length));
					}
					
					
					// Walks every node of the parsed tree and matches elements by name alone,
					// wherever they sit. Each character, muncher, achievement, level or product
					// element therefore adds one entry, whatever its parent.
					using(var xmlReader = xmlPlayerData.CreateReader())
					{
						while (xmlReader.Read())
						{
							// A missing attribute comes back as null, and Convert turns that into
							// 0 or false, overriding the initializers; a missing energyinterval
							// gives 0, not 1. Malformed text throws FormatException, which sends
							// the read to the catch block.
							if (xmlReader.Name == "data" && xmlReader.NodeType == System.Xml.XmlNodeType.Element)
							{			
								playerData.IsPro = Convert.ToBoolean (xmlReader.GetAttribute ("pro"));
								playerData.TutorialFlag = Convert.ToBoolean (xmlReader.GetAttribute ("tflag"));
								// Stored as an int, so the float loads without a fraction.
								playerData.DistanceRecord = Convert.ToInt32 (xmlReader.GetAttribute ("distancerecord"));
								playerData.EnergyIntLevel = Convert.ToInt32 (xmlReader.GetAttribute ("energyinterval"));
								playerData.EnergyAmtLevel = Convert.ToInt32 (xmlReader.GetAttribute ("energyamount"));	
								playerData.ShieldAmtLevel = Convert.ToInt32 (xmlReader.GetAttribute ("shieldamount"));
								playerData.ShieldIntLevel = Convert.ToInt32 (xmlReader.GetAttribute ("shieldinterval"));
								playerData.MunchIntLevel = Convert.ToInt32 (xmlReader.GetAttribute ("munchinterval"));
								playerData.WarpDisLevel = Convert.ToInt32 (xmlReader.GetAttribute ("warpdistance"));
								playerData.JetIntLevel = Convert.ToInt32 (xmlReader.GetAttribute ("jetinterval"));
								playerData.SplicerIntLevel = Convert.ToInt32 (xmlReader.GetAttribute ("splicerinterval"));
								playerData.CurrentLevel = Convert.ToInt32 (xmlReader.GetAttribute ("clevel"));
								playerData.CurrentDistance = Convert.ToInt32 (xmlReader.GetAttribute ("cdistance"));
								playerData.DailyCompleteCount = Convert.ToInt32 (xmlReader.GetAttribute ("dailycomplete"));
								playerData.ShieldCount = Convert.ToInt32 (xmlReader.GetAttribute ("shieldcount"));
								playerData.MuncherCount = Convert.ToInt32 (xmlReader.GetAttribute ("munchercount"));
								playerData.PowerCount = Convert.ToInt32 (xmlReader.GetAttribute ("powercount"));
								playerData.WarpCount = Convert.ToInt32 (xmlReader.GetAttribute ("warpcount"));
								playerData.JetpackCount = Convert.ToInt32 (xmlReader.GetAttribute ("jetpackcount"));
								playerData.SplicerCount = Convert.ToInt32 (xmlReader.GetAttribute ("splicercount"));
								playerData.JumpCount = Convert.ToInt32 (xmlReader.GetAttribute ("jumpcount"));
								playerData.DashCount = Convert.ToInt32 (xmlReader.GetAttribute ("dashcount"));
								playerData.AirdashCount = Convert.ToInt32 (xmlReader.GetAttribute ("airdashcount"));
								playerData.DeathCount = Convert.ToInt32 (xmlReader.GetAttribute ("deathcount"));
								playerData.ReviveCount = Convert.ToInt32 (xmlReader.GetAttribute ("revivecount"));
								playerData.RollCount = Convert.ToInt32 (xmlReader.GetAttribute ("rollcount"));
								playerData.GreenHoleCount = Convert.ToInt32 (xmlReader.GetAttribute ("greenholecount"));
								playerData.GreenHoleRecord = Convert.ToInt32 (xmlReader.GetAttribute ("greenholerecord"));
								playerData.CoinCount = Convert.ToInt32 (xmlReader.GetAttribute ("coincount"));
								playerData.CoinSpent = Convert.ToInt32 (xmlReader.GetAttribute ("coinspent"));
								playerData.DNACount = Convert.ToInt32 (xmlReader.GetAttribute ("dnacount"));
								playerData.DNASpent = Convert.ToInt32 (xmlReader.GetAttribute ("dnaspent"));
								playerData.RateFlag = Convert.ToBoolean (xmlReader.GetAttribute ("rateflag"));
								playerData.LikeFlag = Convert.ToBoolean (xmlReader.GetAttribute ("likeflag"));
								playerData.FollowFlag = Convert.ToBoolean (xmlReader.GetAttribute ("followflag"));
								playerData.FBConnectFlag = Convert.ToBoolean (xmlReader.GetAttribute ("fbconnectflag"));
								playerData.ChallengeID = Convert.ToInt32 (xmlReader.GetAttribute ("challengeid"));
								playerData.ChallengeDay = Convert.ToInt32 (xmlReader.GetAttribute ("challengeday"));
								playerData.ChallengeMonth = Convert.ToInt32 (xmlReader.GetAttribute ("challengemonth"));
								playerData.ChallengeCurrentValue = Convert.ToInt32 (xmlReader.GetAttribute ("challengevalue"));
								playerData.ChallengeStatus = Convert.ToInt32 (xmlReader.GetAttribute ("challengestatus"));
								playerData.ChallengeModifier = Convert.ToInt32 (xmlReader.GetAttribute ("challengemodifier"));
								
								playerData.SelectedLevel = Convert.ToInt32 (xmlReader.GetAttribute ("selectedlevel"));
								playerData.SelectedCharacter = Convert.ToInt32 (xmlReader.GetAttribute ("selectedcharacter"));
								playerData.SelectedMuncher = Convert.ToInt32 (xmlReader.GetAttribute ("selectedmuncher"));
								playerData.PrevLevel = Convert.ToInt32 (xmlReader.GetAttribute ("prevlevel"));
								playerData.PrevCharacter = Convert.ToInt32 (xmlReader.GetAttribute ("prevcharacter"));
								playerData.PrevMuncher = Convert.ToInt32 (xmlReader.GetAttribute ("prevmuncher"));
			
								playerData.EnableBGM = Convert.ToBoolean (xmlReader.GetAttribute ("enablebgm"));
								playerData.EnableSFX = Convert.ToBoolean (xmlReader.GetAttribute ("enablesfx"));
								playerData.EnableVibration = Convert.ToBoolean (xmlReader.GetAttribute ("enablevibration"));
								
								// Parsed as a decimal and then narrowed to float; a missing
								// attribute gives 0.
								playerData.SwipeSensitivity = (float)Convert.ToDecimal (xmlReader.GetAttribute ("swipesense"));
			
							}
							else if (xmlReader.Name == "character" && xmlReader.NodeType == System.Xml.XmlNodeType.Element)
							{
								// Character entries are saved without a flag, so Flag keeps its
								// default of false.
								ShadowItemData item = new ShadowItemData();
								item.ID = Convert.ToInt32 (xmlReader.GetAttribute ("id"));
								item.Status = Convert.ToInt32 (xmlReader.GetAttribute ("status"));
									
								playerData.CharacterDatas.Add(item);
							}
							else if (xmlReader.Name == "muncher" && xmlReader.NodeType == System.Xml.XmlNodeType.Element)
							{
								ShadowItemData item = new ShadowItemData();
								item.ID = Convert.ToInt32 (xmlReader.GetAttribute ("id"));
								item.Status = Convert.ToInt32 (xmlReader.GetAttribute ("status"));
									
								playerData.MuncherDatas.Add(item);
							}
							else if (xmlReader.Name == "achievement" && xmlReader.NodeType == System.Xml.XmlNodeType.Element)
							{
								ShadowItemData item = new ShadowItemData();
								item.ID = Convert.ToInt32 (xmlReader.GetAttribute ("id"));
								item.Status = Convert.ToInt32 (xmlReader.GetAttribute ("status"));
								item.Flag = Convert.ToBoolean (xmlReader.GetAttribute ("flag"));
								
								playerData.Achievements.Add(item);
							}
							else if (xmlReader.Name == "level" && xmlReader.NodeType == System.Xml.XmlNodeType.Element)
							{
								ShadowItemData item = new ShadowItemData();
								item.ID = Convert.ToInt32 (xmlReader.GetAttribute ("id"));
								item.Status = Convert.ToInt32 (xmlReader.GetAttribute ("status"));
								item.Flag = Convert.ToBoolean (xmlReader.GetAttribute ("flag"));
								
								playerData.LevelDatas.Add(item);
							}
							else if (xmlReader.Name == "product" && xmlReader.NodeType == System.Xml.XmlNodeType.Element)
							{
								ShadowProductData item = new ShadowProductData();
								// Taken as a raw string, so no conversion can fail here.
								item.ID = xmlReader.GetAttribute ("id");
								item.Flag = Convert.ToBoolean (xmlReader.GetAttribute ("flag"));
								
								playerData.ProductDatas.Add(item);
							}
						}
					}
				}
			}
			catch (Exception error)
			{
				// playerData is replaced on both branches, so any entries already added from a
				// half-read main file are discarded.
				if(backupPath != null)
				{
					// Passing null as the backup stops the recursion after one backup attempt.
					playerData = readData(backupPath, null, isEncrypted);
				}
				else
				{
					// Reached only when there is no backup left to try, including inside the
					// backup attempt itself. The error from a main file that led on to a backup is
					// therefore never printed.
					Console.WriteLine (error);
					playerData = new ShadowPlayerData();
				}
			}
			
			return playerData;
		}

	    /// <summary>
	    /// Encrypts with Pass. If that throws, for example because Pass is null, it retries with
	    /// the built-in default password, so saved data may be under either password.
	    /// </summary>
	    public static byte[] Encrypt(byte[] plainTextBytes)
		{
			byte[] cipherTextBytes;
			try
			{
				cipherTextBytes = encrypt(plainTextBytes, Pass);
			}
			catch
			{
				cipherTextBytes = encrypt(plainTextBytes, _def_pass);
			}
			
			return cipherTextBytes;
		}   

	    private static byte[] encrypt(byte[] plainTextBytes, string password)
	    {
			byte[] cipherTextBytes;
		
			// Derives a 32-byte key from the password and SaltKey with Rfc2898DeriveBytes, which
			// uses 1000 iterations by default. decrypt repeats this derivation, so it needs the
			// same password and salt.
			var keyBytes = new Rfc2898DeriveBytes(password, Encoding.ASCII.GetBytes(SaltKey)).GetBytes(32);
			// Zero padding fills the last block with 0 bytes up to a multiple of 16 and adds
			// nothing when the data is already aligned. decrypt applies no padding removal, so
			// readData strips the zeros instead.
			var symmetricKey = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.Zeros };
			
			// VIKey serves as the IV for every file, so two saves of identical data produce
			// identical ciphertext.
			using (var encryptor = symmetricKey.CreateEncryptor(keyBytes, Encoding.ASCII.GetBytes(VIKey)))
			{
				using (var memoryStream = new MemoryStream())
				{
					using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
					{
						cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
						// FlushFinalBlock writes out the last padded block. The array is taken
						// only after this call, because otherwise the final block would be
						// missing.
						cryptoStream.FlushFinalBlock();
						cipherTextBytes = memoryStream.ToArray();
						cryptoStream.Close();
					}
					memoryStream.Close();
				}
			}
	    
	    	return cipherTextBytes;
	    }

	    /// <summary>
	    /// Uses the same fallback as Encrypt: if decrypting with Pass throws, it retries with the
	    /// default password.
	    /// </summary>
	    public static byte[] Decrypt(byte[] cipherTextBytes)
	    {
	        byte[] plainTextBytes;
			try
			{
				plainTextBytes = decrypt(cipherTextBytes, Pass);
			}
			catch
			{
				plainTextBytes = decrypt(cipherTextBytes, _def_pass);
			}
			
			return plainTextBytes;
	    }
				
	    /// <summary>
	    /// Mirrors encrypt but uses PaddingMode.None, so no padding is checked or removed. With a
	    /// mismatched key, the result is scrambled bytes rather than an exception; XDocument.Parse
	    /// in readData then usually fails, and the read moves on to the backup.
	    /// </summary>
	    private static byte[] decrypt(byte[] cipherTextBytes, string password)
	    {
	      var keyBytes = new Rfc2898DeriveBytes(password, Encoding.ASCII.GetBytes(SaltKey)).GetBytes(32);
	      var symmetricKey = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.None };
	      var decryptor = symmetricKey.CreateDecryptor(keyBytes, Encoding.ASCII.GetBytes(VIKey));
	      var memoryStream = new MemoryStream(cipherTextBytes);
	      var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
	      // Sized to the ciphertext length, because CBC output without padding is exactly as long
	      // as its input.
	      var plainTextBytes = new byte[cipherTextBytes.Length];
	
	      cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
	      memoryStream.Close();
	      cryptoStream.Close();
	      return plainTextBytes;
	    }
	}
}
