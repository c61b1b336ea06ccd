/*
 * Exchanges length-prefixed messages of type T with a TCP server through an ISerializer. Connect
 * blocks until connected, then switches the socket to non-blocking. WriteMessage serializes into a
 * fixed send buffer and sends what the socket takes. ProcessMessages must be polled: it reads
 * available bytes, parses complete messages, raises onReadMessage for each and turns an error
 * state into a disconnect with callbacks.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.Net.Sockets;



public class TcpClientSerializedConnection<T> : IDisposable
{
	enum ConnectionState
	{
		Unconnected,  
		Connecting,  
		Connected,  
		Disconnecting,  
		Error,  
	}
	
	public delegate void OnReadMessage(T incomingMessage);
	/// <summary>
	/// Starts with an empty handler so it can be raised with no subscribers.
	/// </summary>
	public event OnReadMessage onReadMessage = delegate(T incomingMessage) {}; 
	Queue<T> readMessageQueue = new Queue<T>();
    public bool tcpNoDelay = true;
    public int bufferSize = 1024;
	
    public delegate void OnConnectionComplete();
    /// <summary>
    /// onConnectionComplete and onConnectionFailed are raised without a null check, so they need a
    /// subscriber before Connect is called.
    /// </summary>
    public event OnConnectionComplete onConnectionComplete;

    public delegate void OnConnectionFailed();
    public event OnConnectionFailed onConnectionFailed;
	
	public delegate void OnConnectionError(string error);
	public event OnConnectionError onConnectionError;
	
	public delegate void OnConnectionLog(string logMessage);
	public event OnConnectionLog onConnectionLog;
	
	public ISerializer<T> serializer;
	public string serverAddress;
	public int serverPort;
	
	ConnectionState connectionState = ConnectionState.Unconnected;
	
	TcpClient tcpClient;
	
	byte[] receiveBuffer;
	int currentReceiveBufferBytes; 
	MemoryStream receiveStream;
	
	byte[] sendBuffer;
	int currentSendBufferBytes; 
	MemoryStream sendStream;
	
	string connectionError;
	
	public bool isConnected { get {
		return ConnectionState.Connected == this.connectionState;
	}}
	
	public bool Connect()
	{
		// Only an Unconnected instance connects; a failed attempt leaves the state at Error until
		// ProcessMessages or Disconnect resets it.
		if(ConnectionState.Unconnected != this.connectionState) {
			return false; 
		}
		
		this.connectionError = null;
		this.connectionState = ConnectionState.Connecting;
		
		try
		{
			if(this.onConnectionLog != null){
				this.onConnectionLog("Attempting to connect to " + this.serverAddress + " on port " + this.serverPort);
			}
			this.tcpClient = new TcpClient();
			this.tcpClient.Connect(this.serverAddress, this.serverPort);
			this.tcpClient.Client.Blocking = false;
	
			this.tcpClient.NoDelay = this.tcpNoDelay;
			
			this.receiveBuffer = new byte[this.bufferSize];
			// The streams write straight into the fixed buffers and cannot grow, so a stream
			// position is also a buffer index.
			this.receiveStream = new MemoryStream(this.receiveBuffer, 0, this.bufferSize, true, true);
			
			this.sendBuffer = new byte[this.bufferSize];
			this.sendStream = new MemoryStream(this.sendBuffer, 0, this.bufferSize, true, true);
			
			this.connectionState = ConnectionState.Connected;
			
			this.onConnectionComplete();
			return true;
		}
		catch(Exception error)
		{
			if(this.onConnectionLog != null){
				this.onConnectionLog("Exception when connecting to " + this.serverAddress + " on port " + this.serverPort + " message: " + error);
			}
			this.connectionError = error.Message;
			this.connectionState = ConnectionState.Error;
			if(null != this.tcpClient)
			{
				this.tcpClient.Close();
				this.tcpClient = null;
			}
		}
		
		this.onConnectionFailed();
		return false;
	}
	
	public void WriteMessage(T message)
	{
		if(this.connectionState == ConnectionState.Connected)
		{
			try
			{
				long lastSendPosition = this.sendStream.Position;
				serializer.SerializeWithLengthPrefix(this.sendStream, message);
				this.currentSendBufferBytes += (int)(this.sendStream.Position - lastSendPosition);
				
				int sent = this.tcpClient.Client.Send(this.sendBuffer, 0, this.currentSendBufferBytes, SocketFlags.None);
				
				this.currentSendBufferBytes -= sent;
				if(this.currentSendBufferBytes > 0) {
					// Unsent bytes stay at the front and the stream sits at their end. For
					// example, 10 unsent bytes plus a 20-byte message make 30; if the socket takes
					// 25, the last 5 move to the front and the stream seeks to 5, waiting for the
					// next WriteMessage.
					Buffer.BlockCopy(this.sendBuffer, sent, this.sendBuffer, 0, this.currentSendBufferBytes);
				}
				
				this.sendStream.Seek(this.currentSendBufferBytes, SeekOrigin.Begin);
				this.sendStream.SetLength(this.bufferSize);
			}
			catch(Exception error)
			{
				this.connectionError = error.Message;
				this.connectionState = ConnectionState.Error;
			}
		}
	}
	
	public void ProcessMessages()
	{
		try
		{
			while(this.connectionState == ConnectionState.Connected && this.tcpClient.Client.Available > 0)
			{
				// New bytes go after the unparsed ones at the front, and the stream length is cut
				// to the valid bytes so parsing cannot read stale data.
				this.currentReceiveBufferBytes += this.tcpClient.Client.Receive(this.receiveBuffer, this.currentReceiveBufferBytes, this.bufferSize - this.currentReceiveBufferBytes, SocketFlags.None);
				this.receiveStream.SetLength(this.currentReceiveBufferBytes);			
				this.receiveStream.Seek(0, SeekOrigin.Begin);
				long lastPosition = this.receiveStream.Position;
				
				while(true) 
				{
					T message;
					// For reference-type messages, an incomplete one comes back null and ends the
					// loop; false means the data could not be deserialized.
					if(ReadMessage(this.receiveStream, out message)) 
					{
						if(message != null) 
						{
							lastPosition = this.receiveStream.Position;
							this.readMessageQueue.Enqueue(message);
						}
						else break;
					}
					else 
					{
						this.connectionState = ConnectionState.Error;
						break;
					}
				}
		
				// lastPosition ends where the last complete message ended: with 30 bytes holding
				// messages of 12 and 10, it is 22 and the remaining 8 bytes shift to the front.
				this.currentReceiveBufferBytes -= (int)lastPosition;
				
				if(lastPosition != 0 && this.currentReceiveBufferBytes > 0) {					
					Buffer.BlockCopy(this.receiveBuffer, (int)lastPosition, this.receiveBuffer, 0, this.currentReceiveBufferBytes);
				}
				
				this.receiveStream.SetLength(this.bufferSize);
				
				// A full buffer that still holds no complete message can never be parsed.
				if(this.currentReceiveBufferBytes >= this.bufferSize) {
					this.connectionError = "Incoming message exceeds buffer size";
					this.connectionState = ConnectionState.Error;
				}
			}
		}
		catch(Exception error)
		{
			this.connectionState = ConnectionState.Error;
			this.connectionError = error.Message;
		}
		
		// Messages parsed before an error are still delivered, and before the error callbacks run.
		while(this.readMessageQueue.Count > 0 ) 
		{
			T message = this.readMessageQueue.Dequeue();
			onReadMessage(message);
		}
		
		if(ConnectionState.Error == this.connectionState)
		{
			this.connectionState = ConnectionState.Unconnected;
			this.Disconnect();
			
			if(this.onConnectionError != null){
				this.onConnectionError(this.connectionError);
			}
			this.connectionError = null;
			
			this.onConnectionFailed();
		}
		
		// A socket no longer reported as connected counts as a failure, with no error message.
		if(ConnectionState.Connected == this.connectionState && this.tcpClient.Connected == false) {
			this.connectionState = ConnectionState.Unconnected;
			this.onConnectionFailed();
		}
	}
	
	public void ShutdownSend()
	{
		if(this.tcpClient != null) {
			this.tcpClient.Client.Shutdown(SocketShutdown.Send);
		}
	}
     
	public void Disconnect()
	{
		if(null != this.tcpClient)
		{
			this.tcpClient.Close();
			this.tcpClient = null;
		}
		this.connectionState = ConnectionState.Unconnected;
	}
	
	public void Dispose()
	{
		try
		{
			if(null != this.tcpClient)
			{
				this.tcpClient.Close();
			}
		}
		catch(Exception)
		{
		}
		finally
		{
			this.tcpClient = null;
		}
	}
 
	bool ReadMessage(Stream dataStream, out T message)
	{
		message = default(T);
		long lastPosition = dataStream.Position;
		
		try {
			int MessageSizeBytes;
			// There are too few bytes for the prefix: rewind and report no message yet, so
			// ProcessMessages waits for more data.
			if(!serializer.TryReadLengthPrefix(dataStream, out MessageSizeBytes)) {
				dataStream.Position = lastPosition;
				return true;
			}
			
			if(dataStream.Position + MessageSizeBytes > dataStream.Length) {
				dataStream.Position = lastPosition;
				return true;
			}

			// Deserialization restarts at the prefix, once the check above has shown the whole
			// body is present.
			dataStream.Position = lastPosition;
			message = serializer.DeserializeWithLengthPrefix(dataStream);
			
		} catch (Exception e) {
			this.connectionError = "Serialization error reading message: " + e.ToString();
			return false;
		}

		return true;
	}
}
