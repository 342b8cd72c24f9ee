/*
 * Wraps one TCP connection to a server: it sends raw bytes or UTF-8 text lines and receives binary
 * frames on a background loop. ConnectAsync opens the socket, builds the stream, reader and
 * writer, sets the connected flag, starts ReadAsync and then raises OnConnect; failures come back
 * as (false, message), and the exception is kept in lastException. ReadAsync calls ReadPacket in a
 * loop and raises OnPacketReceived for each frame. Any read error ends the loop and calls
 * Disconnect, which raises OnDisconnect and closes every resource.
 */
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Master_LORVAREL.Tools;

public class TcpClientWrapper
{
    public enum NetworkError
    {
        ServerNot
    }
    
    private TcpClient? _client;
    private NetworkStream? _stream;
    private StreamReader? _reader;
    private StreamWriter? _writer;
    /// <summary>
    /// Set only once the stream exists; both SendAsync overloads check it, it keeps the read loop
    /// running, and it makes Disconnect act only once.
    /// </summary>
    private bool _isConnected;
    /// <summary>
    /// Scratch buffer reused by every ReadPacket call; it grows to fit a larger payload and is
    /// never shrunk.
    /// </summary>
    private byte[] _buffer = new byte[1024];
    public Exception? lastException;
    
    public delegate void MessageReceivedHandler(string message);

    public event MessageReceivedHandler? OnMessageReceived;

    public delegate void MessageReceivedBytesHandler(Packet message);

    public event MessageReceivedBytesHandler? OnPacketReceived;
    
    public delegate void TcpDisconnectHandler();

    public event TcpDisconnectHandler? OnDisconnect;
    
    public event TcpDisconnectHandler? OnConnect;
    
    // Метод для подключения к серверу
    public async Task<(bool, string?)> ConnectAsync(string host, int port)
    {
        try
        {
            // Подключение к TCP-серверу
            _client = new TcpClient();
            await _client.ConnectAsync(host, port);
            _stream = _client.GetStream();
            _reader = new StreamReader(_stream, new UTF8Encoding(false));
            _writer = new StreamWriter(_stream, new UTF8Encoding(false)) { AutoFlush = true };
            _isConnected = true;

            // Асинхронный цикл для чтения данных от сервера
            _ = Task.Run(ReadAsync);

            // Raised only after the stream, writer and flag are ready, so handlers can send
            // straight away.
            OnConnect?.Invoke();

            return (true, null);
        }
        catch (SocketException ex)
        {
            lastException = ex;
            // Releases the partly opened socket; _isConnected stays false, so both send methods
            // keep throwing.
            _client?.Close();
            return (false, $"Ошибка подключения: {ex.Message}");
        }
        catch (OperationCanceledException ex)
        {
            lastException = ex;
            _client?.Close();
            return (false, $"Операция подключения была отменена: {ex.Message}");
        }
        catch (TimeoutException ex)
        {
            lastException = ex;
            _client?.Close();
            return (false, $"Тайм-аут подключения: {ex.Message}");
        }
        catch (Exception ex)
        {
            lastException = ex;
            _client?.Close();
            return (false, $"Неизвестная ошибка: {ex.Message}");
        }
    }
    
    public Packet ReadPacket()
    {
        // Ищем начало пакета (0xC0)
        while (true)
        {
            // Bytes before the 0xC0 marker are dropped one at a time, so reading can get back in
            // step after stray data.
            ReadFull(_buffer, 0, 1);
            Console.WriteLine($"Header byte: {_buffer[0]:X2}");
            if (_buffer[0] == 0xC0) break;
            Console.WriteLine("Invalid packet start, skipping...");
        }

        // Чтение типа пакета
        ReadFull(_buffer, 0, 1);
        byte packType = _buffer[0];
    
        // Чтение длины данных
        ReadFull(_buffer, 0, 2);
        // The length is big-endian: bytes 01 2C give 300.
        ushort dataLen = (ushort)((_buffer[0] << 8) | _buffer[1]);
        Console.WriteLine($"Data length: {dataLen}");

        // The buffer is enlarged only when the payload is larger than it; a length of 0 reads
        // nothing and yields an empty packet.
        if (dataLen > _buffer.Length)
            _buffer = new byte[dataLen];
    
        ReadFull(_buffer, 0, dataLen);

        // Копируем данные в отдельный буфер
        byte[] data = new byte[dataLen];
        // The copy is needed because _buffer is overwritten by the next frame.
        Array.Copy(_buffer, 0, data, 0, dataLen);

        return new Packet(packType, data);
    }

// Вспомогательный метод для полного чтения
private void ReadFull(byte[] buffer, int offset, int count)
    {
        int totalRead = 0;
        while (totalRead < count)
        {
            // Read may return fewer bytes than asked, so the loop keeps reading until count bytes
            // have arrived; a return of 0 means the peer closed the connection.
            int bytesRead = _stream.Read(buffer, offset + totalRead, count - totalRead);
            if (bytesRead == 0)
                throw new IOException("Connection closed while reading");
            totalRead += bytesRead;
        }
    }

    // Асинхронный цикл чтения данных от сервера
    private async Task ReadAsync()
    {
        try
        {
            while (_isConnected)
            {
                var packet = ReadPacket();
            
                OnPacketReceived?.Invoke(packet);
            }
        }
        catch (Exception ex)
        {
            // Any exception lands here, including a closed connection or a stream closed by
            // Disconnect, and it ends the loop.
            lastException = ex;
            Console.WriteLine("Error reading from server: " + ex.Message);
            Disconnect();
        }
    }
    
    /// <summary>
    /// Асинхронная отправка сообщения на сервер
    /// </summary>
    /// <param name="bytes">Данные для отправки</param>
    /// <exception cref="InvalidOperationException"></exception>
    public async Task SendAsync(byte[] bytes)
    {
        if (!_isConnected)
        {
            throw new InvalidOperationException("Not connected to the server.");
        }

        try
        {
            // The bytes are sent as they are, with no framing added; the caller must build the
            // frame, e.g. with Packet.ToBytes.
            await _stream.WriteAsync(bytes, 0, bytes.Length);
            await _stream.FlushAsync();
        }
        catch (Exception ex)
        {
            lastException = ex;
            // The original error is kept both as the inner exception and in lastException.
            throw new InvalidOperationException("Failed to send message to server.", ex);
        }
    }

    /// <summary>
    /// Асинхронная отправка сообщения на сервер
    /// </summary>
    /// <param name="message">Сообщение для отправки</param>
    /// <exception cref="InvalidOperationException"></exception>
    public async Task SendAsync(string message)
    {
        if (!_isConnected)
        {
            throw new InvalidOperationException("Not connected to the server.");
        }
        
        try
        {
            // The writer uses AutoFlush and UTF-8 without a BOM, so each call sends the text plus
            // a line terminator at once.
            await _writer.WriteLineAsync(message);
        }
        catch (Exception ex)
        {
            lastException = ex;
            throw new InvalidOperationException("Failed to send message to server.", ex);
        }
    }
    
    /// <summary>
    /// Отключение от сервера
    /// </summary>
    public void Disconnect()
    {
        if (_isConnected)
        {
            // Raised before the flag is cleared and the streams are closed, so handlers run while
            // the connection still counts as open.
            OnDisconnect?.Invoke();
            _isConnected = false;
            _reader?.Close();
            _writer?.Close();
            _stream?.Close();
            _client?.Close();
        }
    }
}
