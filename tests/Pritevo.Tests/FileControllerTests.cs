/*
 * Each test writes values through FileController, forces TestsA.ReloadPlayerPrefs, and only then
 * reads back. This way the asserts see what was stored rather than what is still held in memory.
 * Both tests run on the per-test data folder that GameTest sets up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Pritevo.Tests
{
	/// <summary>
	/// Issue 2's check: FileController.Save/Load (BinaryFormatter through PlayerPrefs) and EncryptSave/DecryptLoad
	/// (AES through PlayerPrefs) give back what was saved, also after PlayerPrefs are read again from their file,
	/// and a key never saved gives the default.
	/// </summary>
	public class FileControllerTests : GameTest
	{
		[Fact]
		public void SaveLoad_RoundTripsThroughPlayerPrefs_AndUnsavedKeyGivesDefault()
		{
			Assert.True(FileController.Save<string>(GameManager.SD_PLAYER_UUID, "uuid-日本語-1"));
			Assert.True(FileController.Save<int>(GameManager.SD_PLAYER_ID, 4321));
			Assert.True(FileController.Save("abLoadComplete0630___", true));
			Assert.True(FileController.Save("listKey", new List<int> { 3, 1, 2 }));

			// Reloading between the writes and the reads makes every Load go through the stored
			// data.
			TestsA.ReloadPlayerPrefs();

			Assert.Equal("uuid-日本語-1", FileController.Load<string>(GameManager.SD_PLAYER_UUID));
			Assert.Equal(4321, FileController.Load<int>(GameManager.SD_PLAYER_ID));
			Assert.True(FileController.Load<bool>("abLoadComplete0630___"));
			Assert.Equal(new List<int> { 3, 1, 2 }, FileController.Load<List<int>>("listKey"));

			// An unknown key gives default(T) for each type: null for string, 0 for int, false for
			// bool.
			Assert.Null(FileController.Load<string>("neverSaved"));
			Assert.Equal(0, FileController.Load<int>("neverSaved"));
			Assert.False(FileController.Load<bool>("neverSaved"));
		}

		[Fact]
		public void EncryptSaveDecryptLoad_RoundTripsAndStoresNoPlainText_AndUnsavedKeyGivesEmpty()
		{
			// The payload mixes non-ASCII text with a product id that is searched for in the
			// stored string below.
			const string text = "[{\"productId\":\"pritevo.piece.10\",\"receipt\":\"r-榛名\"}]";
			Assert.True(FileController.EncryptSave(GameManager.SD_STORE_PURCHASE, text));

			TestsA.ReloadPlayerPrefs();

			// The raw PlayerPrefs value is read here, bypassing DecryptLoad, to see exactly what
			// sits in storage.
			string stored = PlayerPrefs.GetString(GameManager.SD_STORE_PURCHASE);
			Assert.False(string.IsNullOrEmpty(stored));
			Assert.DoesNotContain("pritevo.piece.10", stored);
			Assert.Equal(text, FileController.DecryptLoad(GameManager.SD_STORE_PURCHASE));
			// For an unknown key DecryptLoad gives an empty string, where Load<string> gives null.
			Assert.Equal(string.Empty, FileController.DecryptLoad("neverSaved"));
		}
	}
}
