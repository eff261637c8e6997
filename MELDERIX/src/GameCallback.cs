/*
 * Declares the callback delegate types used to report connection events and each server push
 * message to game code. They are nested in GameCallback, so callers refer to them as
 * GameCallback.OnPlayerEnterHandler and so on.
 */
using UnityEngine;

namespace MELDERIX {
	public class GameCallback {

		public delegate void OnDefaultHandler();
		public delegate void OnDisconnectNetworkHandler();
		public delegate void OnReConnectHandler();
		public delegate void OnPlayerLoginHandler(OnPlayerLogin onPlayerLogin);
		public delegate void OnPlayerEnterHandler(OnPlayerEnter onPlayerEnter);
		public delegate void OnPlayerLeaveHandler(OnPlayerLeave onPlayerLeave);
		public delegate void OnPlayerReadyHandler(OnPlayerReady onPlayerReady);
		public delegate void OnGameStartHandler(OnGameStart onGameStart);
		public delegate void OnGameFinishHandler(OnGameFinish onGameFinish);
		public delegate void OnChangeCaptainHandler(OnChangeCaptain onChangeCaptain);
		public delegate void OnPlayerEscapeHandler(OnPlayerEscape onPlayerEscape);
		public delegate void OnUpdateAccountAttributesHandler(OnUpdateAccountAttributes onUpdateAccountAttributes);
		public delegate void OnPlayerChangeSeatHandler(OnPlayerChangeSeat onPlayerChangeSeat);
		/// <summary>
		/// Unlike the others, this takes a state string with raw LitJson data instead of a typed
		/// message object.
		/// </summary>
		public delegate void OnChangeSdkStateHandler(string state, LitJson.JsonData data);
	}
}
