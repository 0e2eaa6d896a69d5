// Stand-in for the GooglePlayGames plug-in's saved games (a cloud save service, not rebuilt):
// saved games are opened, read and committed in memory, and every call answers Success unless a
// test has asked an open or a commit to fail, as a network error would.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		static readonly PlayGamesPlatform instance = new PlayGamesPlatform();
		readonly ISavedGameClient savedGame = new MemorySavedGameClient();

		/// <summary>Test-facing: opens (or commits) answer InternalError and no saved game.</summary>
		public static bool SimulateOpenFailure, SimulateCommitFailure;

		public static PlayGamesPlatform Instance
		{
			get { return instance; }
		}

		public ISavedGameClient SavedGame
		{
			get { return savedGame; }
		}

		class Metadata : ISavedGameMetadata
		{
			public SavedGameMetadataUpdate Update;
			public byte[] Data = new byte[0];
		}

		class MemorySavedGameClient : ISavedGameClient
		{
			readonly Dictionary<string, Metadata> games = new Dictionary<string, Metadata>();

			/// <summary>
			/// This stub ignores source and resolutionStrategy and runs completedCallback before
			/// returning, whereas the plug-in answers asynchronously.
			/// </summary>
			public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
				Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback)
			{
				if (SimulateOpenFailure)
				{
					completedCallback(SavedGameRequestStatus.InternalError, null);
					return;
				}
				Metadata game;
				lock (games)
				{
					if (!games.TryGetValue(filename, out game))
					{
						game = new Metadata();
						games[filename] = game;
					}
				}
				completedCallback(SavedGameRequestStatus.Success, game);
			}

			public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
			{
				completedCallback(SavedGameRequestStatus.Success, ((Metadata)metadata).Data);
			}

			public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
				Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
			{
				if (SimulateCommitFailure)
				{
					callback(SavedGameRequestStatus.InternalError, null);
					return;
				}
				Metadata game = (Metadata)metadata;
				game.Data = updatedBinaryData;
				game.Update = updateForMetadata;
				callback(SavedGameRequestStatus.Success, game);
			}
		}
	}
}

namespace GooglePlayGames.BasicApi
{
	public enum DataSource
	{
		ReadCacheOrNetwork,
	}
}

namespace GooglePlayGames.BasicApi.SavedGame
{
	/// <summary>
	/// Only two results exist here; the plug-in also reports timeouts, authentication errors and
	/// bad input.
	/// </summary>
	public enum SavedGameRequestStatus
	{
		Success = 1,
		InternalError = -2,
	}

	public enum ConflictResolutionStrategy
	{
		UseOriginal,
	}

	/// <summary>
	/// Empty in this stub; the plug-in's metadata exposes properties such as Filename, Description
	/// and IsOpen.
	/// </summary>
	public interface ISavedGameMetadata
	{
	}

	public interface ISavedGameClient
	{
		void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
			Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);
		void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
		void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
			Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
	}

	public struct SavedGameMetadataUpdate
	{
		public string Description { get; private set; }
		public TimeSpan PlayedTime { get; private set; }
		public byte[] CoverImage { get; private set; }

		public class Builder
		{
			SavedGameMetadataUpdate update;

			public Builder WithUpdatedDescription(string description)
			{
				update.Description = description;
				return this;
			}

			public Builder WithUpdatedPlayedTime(TimeSpan newPlayedTime)
			{
				update.PlayedTime = newPlayedTime;
				return this;
			}

			public Builder WithUpdatedPngCoverImage(byte[] newPngCoverImage)
			{
				update.CoverImage = newPngCoverImage;
				return this;
			}

			public SavedGameMetadataUpdate Build()
			{
				return update;
			}
		}
	}
}
