// Stand-in for websocket-sharp (the old API the code calls): a client socket handing on to System.Net.WebSockets.ClientWebSocket, raising its events from a background task.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WebSocketSharp
{
	public enum WsState { CONNECTING, OPEN, CLOSING, CLOSED }

	public enum Opcode : byte { TEXT = 1, BINARY = 2, PONG = 10 }

	public enum CloseStatusCode : ushort { NORMAL = 1000, ABNORMAL = 1006 }

	public enum ByteOrder { BIG = 1 }

	public static class Ext
	{
		public static byte[] ToBytes(this ushort value, ByteOrder order)
		{
			byte[] bytes = BitConverter.GetBytes(value);
			if ((order == ByteOrder.BIG) == BitConverter.IsLittleEndian)
				Array.Reverse(bytes);
			return bytes;
		}
	}

	public class PayloadData
	{
		public PayloadData(byte[] data) { ApplicationData = data ?? new byte[0]; }

		public byte[] ApplicationData { get; private set; }
	}

	public class MessageEventArgs : EventArgs
	{
		public MessageEventArgs(Opcode type, PayloadData data)
		{
			Type = type;
			RawData = data != null ? data.ApplicationData : new byte[0];
		}

		public Opcode Type { get; private set; }
		public byte[] RawData { get; private set; }
		public string Data { get { return Encoding.UTF8.GetString(RawData); } }
	}

	public class CloseEventArgs : EventArgs
	{
		public CloseEventArgs(PayloadData data)
		{
			byte[] raw = data != null ? data.ApplicationData : new byte[0];
			Code = raw.Length >= 2 ? (ushort)(raw[0] << 8 | raw[1]) : (ushort)1005;
			Reason = raw.Length > 2 ? Encoding.UTF8.GetString(raw, 2, raw.Length - 2) : string.Empty;
		}

		public ushort Code { get; private set; }
		public string Reason { get; private set; }
	}

	public class ErrorEventArgs : EventArgs
	{
		public ErrorEventArgs(string message) { Message = message; }

		public string Message { get; private set; }
	}

	public class WebSocket
	{
		private readonly string[] _protocols;
		private readonly EventHandler _onOpen;
		private readonly EventHandler<MessageEventArgs> _onMessage;
		private readonly EventHandler<ErrorEventArgs> _onError;
		private readonly EventHandler<CloseEventArgs> _onClose;
		private readonly object _sendLock = new object();
		private ClientWebSocket _ws;
		private volatile WsState _state = WsState.CLOSED;

		/// <summary>Connects at once, as the old library's constructor with handlers did. The address argument is accepted and not used: the socket goes to the url only.</summary>
		public WebSocket(string url, string ipAddress, EventHandler onOpen, EventHandler<MessageEventArgs> onMessage, EventHandler<ErrorEventArgs> onError, EventHandler<CloseEventArgs> onClose, params string[] protocols)
		{
			Url = new Uri(url);
			_onOpen = onOpen;
			_onMessage = onMessage;
			_onError = onError;
			_onClose = onClose;
			_protocols = protocols;
			Connect();
		}

		public Uri Url { get; private set; }
		public WsState ReadyState { get { return _state; } }

		public void Connect()
		{
			if (_state == WsState.OPEN || _state == WsState.CONNECTING)
				return;
			var ws = new ClientWebSocket();
			foreach (string protocol in _protocols)
				ws.Options.AddSubProtocol(protocol);
			_ws = ws;
			_state = WsState.CONNECTING;
			Task.Run(() => Run(ws));
		}

		public void Close() { Close(CloseStatusCode.NORMAL); }

		public void Close(CloseStatusCode code)
		{
			ClientWebSocket ws = _ws;
			if (ws == null || _state == WsState.CLOSED || _state == WsState.CLOSING)
				return;
			if (_state == WsState.CONNECTING)
			{
				_ws = null;
				_state = WsState.CLOSED;
				ws.Abort();
				return;
			}
			_state = WsState.CLOSING;
			try { ws.CloseOutputAsync((WebSocketCloseStatus)code, string.Empty, CancellationToken.None).Wait(); }
			catch (Exception e) { Error(e); ws.Abort(); }
		}

		public void Send(string data) { Send(Encoding.UTF8.GetBytes(data), WebSocketMessageType.Text); }

		public void Send(byte[] data) { Send(data, WebSocketMessageType.Binary); }

		/// <summary>ClientWebSocket answers pings itself and shows no pong, so a pong is raised here a moment later, from another thread as a received one would be.</summary>
		public void SendPing()
		{
			if (_state == WsState.OPEN)
				Task.Delay(1).ContinueWith(t => _onMessage?.Invoke(this, new MessageEventArgs(Opcode.PONG, null)));
		}

		private void Send(byte[] data, WebSocketMessageType type)
		{
			try
			{
				lock (_sendLock)
					_ws.SendAsync(new ArraySegment<byte>(data), type, true, CancellationToken.None).Wait();
			}
			catch (Exception e) { Error(e); }
		}

		private async Task Run(ClientWebSocket ws)
		{
			ushort code = (ushort)CloseStatusCode.ABNORMAL;
			string reason = string.Empty;
			try
			{
				await ws.ConnectAsync(Url, CancellationToken.None);
				_state = WsState.OPEN;
				_onOpen?.Invoke(this, EventArgs.Empty);
				var buffer = new byte[8192];
				var message = new MemoryStream();
				while (true)
				{
					WebSocketReceiveResult result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
					if (result.MessageType == WebSocketMessageType.Close)
					{
						code = (ushort)(ws.CloseStatus ?? (WebSocketCloseStatus)1005);
						reason = ws.CloseStatusDescription ?? string.Empty;
						if (ws.State == WebSocketState.CloseReceived)
							await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
						break;
					}
					message.Write(buffer, 0, result.Count);
					if (!result.EndOfMessage)
						continue;
					var args = new MessageEventArgs(result.MessageType == WebSocketMessageType.Text ? Opcode.TEXT : Opcode.BINARY, new PayloadData(message.ToArray()));
					message.SetLength(0);
					_onMessage?.Invoke(this, args);
				}
			}
			catch (Exception e)
			{
				if (_ws == ws)
					Error(e);
			}
			if (_ws != ws)
				return;
			_state = WsState.CLOSED;
			byte[] payload = new byte[2 + Encoding.UTF8.GetByteCount(reason)];
			code.ToBytes(ByteOrder.BIG).CopyTo(payload, 0);
			Encoding.UTF8.GetBytes(reason, 0, reason.Length, payload, 2);
			_onClose?.Invoke(this, new CloseEventArgs(new PayloadData(payload)));
		}

		private void Error(Exception e)
		{
			_onError?.Invoke(this, new ErrorEventArgs((e is AggregateException ? e.InnerException : e).Message));
		}
	}
}
