/*
 * Wraps a TCP connection, optionally carried over TLS as the client side, and runs an asynchronous
 * ASCII read loop that appends incoming text to a locked buffer, which callers drain with GetData.
 * Setup must run before any send or receive, because it creates the stream and starts the first
 * read. Each Receive callback re-arms the next read until the peer closes or an error calls Close.
 * Client builds on Connection by dialing a host, sending "hello" and recording whether the link is
 * up. The owner calls CheckAlive to send a periodic "ping" and to close the socket once the peer
 * has gone.
 */
using System; 
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
namespace LordeZa 
{ 
	public abstract class iMulti 
	{ 
	    public delegate void ReceiveData(Client con, string msg);

	} 

public class Connection
{
	/// <summary>
	/// Each read takes at most this many bytes, and the buffers are sized from it.
	/// </summary>
	protected int bufferSize = 1024;
  	public int BufferSize { get { return bufferSize; } } 
  	protected NetworkStream stream;
    protected SslStream sStream;
  	protected TcpClient client;
	protected byte[] inputBuffer; 
	protected byte[] outputBuffer;
	private string input;
	private object inputLock=new object();
    public bool UseSsl;
	protected DateTime lastPing;
	
	private bool alive = true; 
    public bool Alive { get { return alive; } }
	
	private bool dataPending = false; 
    public bool Pending { get { return dataPending; } }

	private System.Text.ASCIIEncoding encoding=new System.Text.ASCIIEncoding();
	protected string ipinfo="";
	protected string host;
	
    public  TcpClient Client
    {
    	get { 
    		return client;
    	}
	}
    
   /// <summary>
   /// UseSsl and host must be set before this call, because the TLS handshake runs synchronously
   /// here and throws when OnCertificateValidation rejects the certificate.
   /// </summary>
   protected void Setup(TcpClient c)
    {
    	client=c;
    	if (UseSsl)
    	{
			RemoteCertificateValidationCallback certCallback=new RemoteCertificateValidationCallback(OnCertificateValidation
);
			sStream=new SslStream(client.GetStream(), true, certCallback);
			// The host name that the caller gave is passed as the server's name, so the certificate
			// is checked against it.
			sStream.AuthenticateAsClient(host);
			  if (sStream.IsAuthenticated) {
				Console.WriteLine("IsAuthenticated: {0}", sStream.IsAuthenticated);
				Console.WriteLine("IsMutuallyAuthenticated: {0}", sStream.IsMutuallyAuthenticated);
				Console.WriteLine("IsEncrypted: {0}", sStream.IsEncrypted);
				Console.WriteLine("IsSigned: {0}", sStream.IsSigned);
				Console.WriteLine("IsServer: {0}", sStream.IsServer);


					}
    	}
    	else
    	{
    		stream=new NetworkStream(client.Client);
    	}
    	Setup();
   }
    
    private void Setup()
    {
    	// Reallocates both buffers, resets the ping clock and starts the read loop, so this must
    	// come after the stream exists.
    	ipinfo=client.Client.RemoteEndPoint.ToString();
    	inputBuffer=new byte[bufferSize];
    
    	outputBuffer=new byte[bufferSize];
    	lastPing=DateTime.Now;
    	BeginAsyncReceive();
    } 
    
    /// <summary>
    /// The stream is passed as the async state so that Receive ends the read on the same object
    /// that began it.
    /// </summary>
    protected void  BeginAsyncReceive() 
	{ 
		if (UseSsl)
			sStream.BeginRead ( inputBuffer, 0 , bufferSize, new AsyncCallback(Receive), sStream); 
		else
      		stream.BeginRead(inputBuffer,0,bufferSize,new AsyncCallback(Receive),stream); 
	} 

	/// <summary>
	/// Characters outside ASCII become '?' in the bytes sent. A socket or IO failure closes the
	/// connection, while any other exception is only logged.
	/// </summary>
	public void Send(string msg)
	{
		outputBuffer=System.Text.ASCIIEncoding.ASCII.GetBytes(msg);
  		try 
  		{ 
  			if (UseSsl)
  				sStream.Write(outputBuffer);
      		else
      			stream.Write(outputBuffer,0,outputBuffer.Length);
      	} 
      	catch (SocketException) 
      	{
      		Close();            	
      	} 
      	catch (IOException)
      	{
      		Close();
      	}
      	catch(Exception e)
      	{
      		Console.WriteLine(e.ToString());
      	} 
	}
	
	
	/// <summary>
	/// Runs on an I/O callback thread; input is shared with GetData under inputLock.
	/// </summary>
	private void Receive(IAsyncResult result)
	{
		// After Close, a late callback stops here without ending the read or starting another.
		if (!alive)
			return;
	int numberOfBytesRead;
    try 
    {
     if (UseSsl)
		{
      		numberOfBytesRead=((SslStream)result.AsyncState).EndRead(result);
      	}
      else
		{
      		numberOfBytesRead=((Stream)result.AsyncState).EndRead(result);
      	}		
    	
		// A read of zero bytes means the peer has closed its side.
		if (numberOfBytesRead>0)
     	{
     		lock (inputLock)
     			input+=System.Text.ASCIIEncoding.ASCII.GetString(inputBuffer,0,numberOfBytesRead);
			// While bytes still wait on the socket, the next read starts before Pending is set.
			// For example, with 2500 bytes waiting, the reads take 1024, 1024 and 452 bytes, and
			// only after the last one is the data flagged as pending.
			if (client.Client.Available>0)
     		{
     			BeginAsyncReceive();
     			return;
     		}
     	}
      	else 
       	{
       		Close();
       		return;
       	} 
    } 
    catch (SocketException e) 
    { 
      Console.WriteLine(string.Format("ReadCallback Socket Exception: {0}, {1}.", e.ErrorCode, e.ToString())); 
      Close();
      return;
    } 
    catch(Exception e)
      { 
      Console.WriteLine(string.Format("ReadCallback Exception: {0}.", e.ToString()));
       Close(); 
      return;
    } 
	dataPending=true;
	BeginAsyncReceive();
}

	public string GetData()
	{
		lock (inputLock)
		{
			dataPending=false;
			// Hands over everything gathered so far, trimmed at its ends only, and clears it, so
			// each piece of text is returned once.
			string d=input.Trim();
			input="";	
			return d; 
		}
	}

	/// <summary>
	/// Returns true when a newline is directly followed by a carriage return, in that order.
	/// </summary>
	private bool Complete(string msg)
	{
		return msg.IndexOf("\n\r")>=0;
	}
	
	public void CheckAlive()
	{
		if (!alive)
			return;
			
		// At most one ping goes out every 120 seconds, and only as often as CheckAlive is called.
		if ((DateTime.Now-lastPing).TotalSeconds>=120)
		{		
			Send("ping");
			lastPing=DateTime.Now;
		}
		try {
		// A zero-timeout poll that reports the socket readable while no bytes are available means
		// the remote end has closed.
		if (client.Client. Poll (0, SelectMode.SelectRead))
		{
			if (client.Client. Available == 0)
			{
				Console.WriteLine("killed from check");
				Close();
			}
		}
		} catch(Exception ex)
		{
			Console.WriteLine(ex.ToString());
		}
			
	}
	
	/// <summary>
	/// Once alive is false, Receive and CheckAlive both return at once.
	/// </summary>
	public void Close()
	{
		client.Close();
		alive=false;
	}


/// <summary>
/// Accepts the certificate only when there are no policy errors. Returning false makes
/// AuthenticateAsClient throw inside Setup.
/// </summary>
private static bool OnCertificateValidation(
    object sender,
    X509Certificate certificate,
    X509Chain chain,
    SslPolicyErrors errors)
{

        Console.WriteLine("Server Certificate Issued To: {0}", certificate.Subject);
        Console.WriteLine("Server Certificate Issued By: {0}", certificate.Issuer);
		if (errors!=SslPolicyErrors.None)
		{
				Console.WriteLine("Server Certificate Validation Error");
				Console.WriteLine(errors);
				return false;
		}	
		else
		{
			Console.WriteLine("No Certificate Validation Errors");
			return true;
		}
}

}


public class Client:Connection
{
	
	private TcpClient tClient;
	
	private bool connected;
	public bool Connected { get { return connected; } set {connected = value;} }
	
	private string nick;
	public string Nick { get { return nick; } }
	
	public Client()
	{
	}
	
	/// <summary>
	/// host is stored before Setup because the handshake checks the certificate against it. Any
	/// failure while connecting or during the handshake closes tClient, leaves Connected false and
	/// sends no hello.
	/// </summary>
	public Client(string host,int port,string nick,bool secure)
	{
		this.nick=nick;
		this.host=host;
		inputBuffer=new byte[bufferSize];
    	outputBuffer=new byte[bufferSize];
    	lastPing=DateTime.Now;

        IPAddress ip;
        IPHostEntry ipHostInfo = Dns.GetHostEntry(host);
        ip = ipHostInfo.AddressList[0];
        
        
        if (secure)
        {
        	UseSsl=true;
        }
        else
        	UseSsl=false;

		try {
			tClient=new TcpClient(host,port);
			Setup(tClient);
		}
		catch
		{
			if (tClient!=null)
				tClient.Close();
			connected=false;
			return;
		}
		Send("hello");
		// Mirrors Alive, so a failed hello that closed the link leaves Connected false.
		connected=Alive;
	}
	
	/// <summary>
	/// Wraps a TcpClient that is already connected. UseSsl is still false here, so a plain stream
	/// is used.
	/// </summary>
	public Client(TcpClient c)
		{
			tClient=c;
			Setup(c);
			connected=true;
		}
	
	/// <summary>
	/// Only reallocates the buffers and restarts the ping clock.
	/// </summary>
	public void SetConnection(Connection con)
	{
		inputBuffer=new byte[bufferSize];
    	outputBuffer=new byte[bufferSize];
    	lastPing=DateTime.Now;
	}
	
}

	} 
