using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace Boardgame.Social
{
	/// <summary>
	/// Asks the room service for a room code tied to a custom identifier, running the request as a
	/// coroutine on the given MonoBehaviour.
	/// </summary>
	public class StringToRoomCode
	{
		private MonoBehaviour coroutineSpinner;

		public StringToRoomCode(MonoBehaviour coroutineSpinner)
		{
			this.coroutineSpinner = coroutineSpinner;
		}

		/// <summary>
		/// Converts a custom uniqueIdentifier into a valid room code that may be used to connect
		/// to another player in the game
		/// </summary>
		/// <param name="onDone">Will be called when the process completes or fails. If there was en error, the result parameter will be null,
		/// otherwise it will be the room code. </param>
		public void GetRoomCodeFromString(string uniqueIdentifier, Action<string> onDone)
		{
			// The coroutine stops if coroutineSpinner is destroyed or disabled, and then onDone is
			// never called.
			coroutineSpinner.StartCoroutine(RequestRoomCodeFromString(uniqueIdentifier, onDone));
		}

		private IEnumerator RequestRoomCodeFromString(string uniqueIdentifier, Action<string> onDone)
		{
			SocialHub.Log(string.Format("Requesting room code from string \"{0}\"", uniqueIdentifier));

			ResponseHeader responseHeader = null;
			// At most three attempts. Only a connection error leads to another attempt; any other
			// result ends the loop, and only a non-error response is parsed.
			int numRetries = 3;

			while (responseHeader == null && numRetries > 0)
			{
				numRetries--;
				
				UnityWebRequest request =
					new UnityWebRequest("https://api.rooms.example/privateRooms/rooms/", UnityWebRequest.kHttpVerbPOST);
				RequestHeader requestHeader = new RequestHeader();
				// The request body is JSON, for example {"floorId":"1","customId":"abc"}, sent as
				// ASCII bytes.
				requestHeader.floorId = "1"; // Always 1 for now
				requestHeader.customId = uniqueIdentifier;
				string jsonRequestHeader = JsonUtility.ToJson(requestHeader);

				byte[] bodyRaw = Encoding.ASCII.GetBytes(jsonRequestHeader);
				request.uploadHandler = new UploadHandlerRaw(bodyRaw);
				request.downloadHandler = new DownloadHandlerBuffer();

				request.SendWebRequest();
				// Polled once per frame until the request finishes.
				while (!request.isDone)
				{
					SocialHub.Spam("Request download progress: " + request.downloadProgress);
					yield return null;
				}

				SocialHub.Spam("Request IS DONE!");
				SocialHub.Spam("Error: " + request.error);
				SocialHub.Spam("Response code: " + request.responseCode);

				if (request.result == UnityWebRequest.Result.ConnectionError)
				{
					// Could not reach the server
					SocialHub.Error(
						$"StringToRoomCode - Failed to convert a string to a room code. Error message: {request.error} (Http Code: {request.responseCode}) {numRetries} retrie(s) left. ");
				}
				else if (request.result == UnityWebRequest.Result.ProtocolError)
				{
					// The server answered with an error status
					SocialHub.Error(
						$"StringToRoomCode - Failed to convert a string to a room code. Error message: {request.error} (Http Code: {request.responseCode})");
					break;
				}
				else
				{
					responseHeader = JsonUtility.FromJson<ResponseHeader>(request.downloadHandler.text);
				}
			}

			if (responseHeader == null)
			{
				onDone?.Invoke(null);
			}
			else
			{
				// The leading "1" is the prefix SocialProviderParea strips again. Access code
				// "23456" gives "123456".
				onDone?.Invoke("1" + responseHeader.accessCode);
			}
			
			
		}

		[Serializable]
		private class RequestHeader
		{
			public string floorId;
			public string customId;
		}

		[Serializable]
		private class ResponseHeader
		{
			public string floorId;
			public string photonRoomId;
			public string accessCode;
			public string customId;
		}


	}
}
