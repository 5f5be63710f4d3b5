/*
 * Runs FileManager's player-data file round trips, encrypted and plain, in a fresh temporary
 * directory for each test. It also checks that reading falls back from the main file to a backup
 * and then to a default ShadowPlayerData. Finally it checks that Encrypt and Decrypt use whatever
 * static Pass, SaltKey and VIKey are set, restoring the earlier values afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Xunit;

namespace GRExt.Tests
{
	// One class, so that the tests that change FileManager's static keys never run beside the others.
	public class FileIOTests : IDisposable
	{
		/// <summary>
		/// Created once for each test instance and deleted with its contents by Dispose.
		/// </summary>
		private string _dir = Directory.CreateTempSubdirectory("grext").FullName;

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		/// <summary>
		/// Gives each public int and float field its own value from 2 upward and flips each bool,
		/// so any field that writing or reading drops would differ from the expected object.
		/// </summary>
		private static ShadowPlayerData Sample()
		{
			ShadowPlayerData data = new ShadowPlayerData();
			int value = 2;
			foreach (FieldInfo field in typeof(ShadowPlayerData).GetFields())
			{
				if (field.FieldType == typeof(int))
					field.SetValue(data, value++);
				else if (field.FieldType == typeof(float))
					field.SetValue(data, (float)value++);
				else if (field.FieldType == typeof(bool))
					field.SetValue(data, !(bool)field.GetValue(data));
			}
			// Replaces the whole number the loop gave this field, so the round trip must also keep
			// a fraction.
			data.SwipeSensitivity = 52.5f;
			data.CharacterDatas.Add(new ShadowItemData { ID = 3, Status = 1 });
			data.CharacterDatas.Add(new ShadowItemData { ID = 4, Status = 2 });
			data.MuncherDatas.Add(new ShadowItemData { ID = 5, Status = 3 });
			data.Achievements.Add(new ShadowItemData { ID = 6, Status = 4, Flag = true });
			data.Achievements.Add(new ShadowItemData { ID = 7, Status = 5 });
			data.LevelDatas.Add(new ShadowItemData { ID = 8, Status = 6, Flag = true });
			data.ProductDatas.Add(new ShadowProductData { ID = "coins100", Flag = true });
			return data;
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void WrittenDataReadsBackWhole(bool isEncrypted)
		{
			string path = Path.Combine(_dir, "player.dat");
			ShadowPlayerData data = Sample();

			FileManager.writeData(data, path, isEncrypted);

			// Only the plain file may show the attribute name in readable text.
			Assert.Equal(!isEncrypted, File.ReadAllText(path).Contains("coincount"));
			// The strict comparison walks every member and list entry, so a count or field that
			// differs fails the test.
			Assert.Equivalent(data, FileManager.readData(path, null, isEncrypted), true);
		}

		[Fact]
		public void ReadFallsBackToBackupThenToDefaults()
		{
			string path = Path.Combine(_dir, "player.dat");
			string backupPath = Path.Combine(_dir, "backup.dat");
			ShadowPlayerData data = Sample();
			FileManager.writeData(data, backupPath, true);

			// The main file does not exist yet, so the data must come from the backup.
			Assert.Equivalent(data, FileManager.readData(path, backupPath, true), true);

			// An unparsable main file must also lead to the backup.
			File.WriteAllText(path, "not player data");
			Assert.Equivalent(data, FileManager.readData(path, backupPath, true), true);

			// With neither file readable, an empty default object is expected.
			Assert.Equivalent(new ShadowPlayerData(), FileManager.readData(path, Path.Combine(_dir, "none.dat"), true), true);
		}

		[Fact]
		public void EncryptionFollowsTheKeysACallerSets()
		{
			// The keys are static, so they are saved here and set back in the finally block.
			string pass = FileManager.Pass, salt = FileManager.SaltKey, vi = FileManager.VIKey;
			byte[] plain = Encoding.UTF8.GetBytes("<data coincount=\"12\" />");
			try
			{
				FileManager.Pass = "another pass";
				FileManager.SaltKey = "another salt";
				FileManager.VIKey = "0123456789abcdef";
				byte[] cipher = FileManager.Encrypt(plain);
				byte[] back = FileManager.Decrypt(cipher);

				// Decrypt may return more bytes than were encrypted; only the leading bytes are
				// compared, and the remainder must all be zero.
				Assert.NotEqual(plain, cipher.Take(plain.Length));
				Assert.Equal(plain, back.Take(plain.Length));
				Assert.All(back.Skip(plain.Length), b => Assert.Equal(0, b));

				FileManager.Pass = "wrong pass";
				// A wrong pass yields different bytes rather than an exception.
				Assert.NotEqual(plain, FileManager.Decrypt(cipher).Take(plain.Length));

				FileManager.Pass = null;
				cipher = FileManager.Encrypt(plain);
				Assert.Equal(plain, FileManager.Decrypt(cipher).Take(plain.Length));
				FileManager.Pass = pass;
				// With the same salt and VI, a null pass encrypts exactly as the saved pass does.
				Assert.Equal(cipher, FileManager.Encrypt(plain));
			}
			finally
			{
				FileManager.Pass = pass;
				FileManager.SaltKey = salt;
				FileManager.VIKey = vi;
			}
		}
	}
}
