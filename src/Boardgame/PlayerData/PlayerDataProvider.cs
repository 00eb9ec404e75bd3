/*
 * Declares the callback-based contract for getting, saving and deleting player data by account id.
 * Each operation has its own error enum, and only getting data distinguishes several causes.
 */
using System;

namespace Boardgame.PlayerData
{
	public enum GetDataError
	{
		NoPreviousDataExists,
		Unknown,
		PlayFabClientAPIError,
		PlayFabLoginError,
	}

	public enum SaveDataError
	{
		Unknown,
	}

	public enum DeleteDataError
	{
		Unknown,
	}

	public interface IPlayerDataProvider
	{
		void GetPlayerData(string userAccountID, Action<PlayerData> onSuccess, Action<GetDataError> onFail);
		void SavePlayerData(PlayerData playerData, Action onSuccess, Action<SaveDataError> onFail);
		void DeletePlayerData(string userAccountID, Action onSuccess, Action<DeleteDataError> onFail);
	}
}
