/*
 * Checks network conditions: how far the local UTC clock is from an NTP server, whether a host
 * answers a ping, and what a ping status means in Russian text. CheckTimeAsync goes through the
 * nested NtpClient, which sends one 48-byte client request over UDP, reads the transmit timestamp
 * from the reply and converts it to a UTC DateTime. Any failure on that path surfaces as an
 * exception, which CheckTimeAsync turns into (false, 0). Ping returns the raw reply or the
 * exception text, and the reply can be passed to GetErrorDescription. The only mutable shared
 * value is NtpClient.NtpServer.
 */
using Master_LORVAREL.Tools;
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Моя_ячейка.Tools
{
    public class ToolsNetwork
    {
        /// <summary>
        /// Callers compare the timeDifferenceSeconds value from CheckTimeAsync against this threshold.
        /// </summary>
        public const int TimeDifferenceThresholdSeconds = 60; // Порог в секундах

        // NTP сервер
        private const string NtpServer = "time.windows.com";

        /// <summary>
        /// Returns (true, seconds) when a server time was read, where seconds is the absolute gap
        /// to DateTime.UtcNow. Convert.ToInt32 rounds halves to even, so 59.5 becomes 60 and 60.5
        /// also becomes 60.
        /// </summary>
        public static async Task<(bool result, int timeDifferenceSeconds)> CheckTimeAsync()
        {
            try
            {
                // The wait is bounded by the client's own 5-second timeout.
                var networkTime = await NtpClient.GetNetworkTimeAsync();
                // This is read after the reply arrives, so the gap also contains the network delay
                // of the reply.
                var localTime = DateTime.UtcNow;
                // Math.Abs drops the direction: a local clock 90 s ahead and one 90 s behind both
                // give 90.
                var timeDifference = Math.Abs((networkTime - localTime).TotalSeconds);
                // This is logged on every successful read, before any comparison with the
                // threshold.
                ToolsLog.Log($"Время компьютера не синхронизировано, время сервера: {networkTime} время компьютера: {localTime} разница: {timeDifference}");


                return (true, Convert.ToInt32(timeDifference));
            }
            catch (Exception ex)
            {
                ToolsLog.LogWarning($"CheckTimeAsync, {ex}");

                // Any exception, whether a TimeoutException from NtpClient or a socket or name
                // resolution error, ends here. So 0 in this tuple does not mean the clocks agree.
                return (false, 0);
            }
        }


        // Метод для получения сетевого времени через NTP
        private static async Task<DateTime> GetNetworkTimeAsync(CancellationToken cancellationToken)
        {
            // Builds the same request as NtpClient, but against the outer NtpServer constant. The
            // wait is bounded by a 5-second timer linked to the caller's token.
            var ntpData = new byte[48]; // NTP пакет
            ntpData[0] = 0x1B; // Старт бит, LI, VN, Mode (3 = клиентский запрос)

            using var client = new UdpClient();
            client.Connect(NtpServer, 123); // Подключаемся к NTP по UDP

            // Отправляем запрос на сервер
            await client.SendAsync(ntpData, ntpData.Length);

            // Ожидаем ответ от сервера с таймаутом
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // CancelAfter starts counting only here, after the send, so the 5 seconds cover the
            // receive alone.
            linkedCts.CancelAfter(TimeSpan.FromSeconds(5));  // Таймаут 5 секунд

            var receiveTask = client.ReceiveAsync();

            // A Task.Delay with an infinite period completes only when the linked token is
            // cancelled. WhenAny then returns that cancelled delay without throwing, so both the
            // timeout and the caller's cancellation surface as the TimeoutException below, not as
            // OperationCanceledException.
            if (await Task.WhenAny(receiveTask, Task.Delay(Timeout.Infinite, linkedCts.Token)) != receiveTask)
            {
                throw new TimeoutException("Получение времени от NTP сервера заняло слишком много времени.");
            }

            // The receive task has already finished here, so the await only unwraps the datagram
            // or rethrows its error.
            ntpData = (await receiveTask).Buffer;

            // Извлекаем время из пакета
            ulong intPart = BitConverter.ToUInt32(ntpData, 40);
            // Bytes 40 to 47 hold the NTP transmit timestamp: 32 bits of seconds and then 32 bits
            // of fraction, both big-endian.
            ulong fractPart = BitConverter.ToUInt32(ntpData, 44);

            // BitConverter reads in the machine's byte order, so on a little-endian host the swap
            // recovers the big-endian wire value.
            intPart = SwapEndianness(intPart);
            fractPart = SwapEndianness(fractPart);

            // The constant is the number of seconds from the NTP epoch to the Unix epoch, so the
            // difference can go to UnixEpoch.AddSeconds. A timestamp smaller than the constant
            // ends in an exception, from the ulong subtraction or from AddSeconds.
            var seconds = intPart - 2208988800UL;
            // The fraction counts units of 1/2^32 second, so 0x80000000 gives 2147483648 * 1000 /
            // 4294967296 = 500 ms.
            var milliseconds = fractPart * 1000d / 0x100000000L;

            // Преобразуем в человеческое время
            return DateTime.UnixEpoch.AddSeconds(seconds).AddMilliseconds(milliseconds);
        }


        /// <summary>
        /// Reverses the low four bytes, so 0x11223344 becomes 0x44332211. Bits above 32 are masked
        /// away, and the ulong operand keeps the shifts from overflowing before the final cast.
        /// </summary>
        private static uint SwapEndianness(ulong x)
        {
            return (uint)(((x & 0x000000ff) << 24) +
                          ((x & 0x0000ff00) << 8) +
                          ((x & 0x00ff0000) >> 8) +
                          ((x & 0xff000000) >> 24));
        }

        /// <summary>
        /// Maps the reply's Status to a fixed message; any status not listed gets the default text.
        /// </summary>
        public static string GetErrorDescription(PingReply reply)
        {// PING: Запрос проверки связи ICMP выполнен успешно. Получен ответ
            ///https://learn.microsoft.com/ru-ru/windows/win32/api/ipexport/ns-ipexport-icmp_echo_reply32
            IPStatus status = reply.Status;
            switch (status)
            {
                case IPStatus.Success:
                    return "Запрос проверки связи ICMP выполнен успешно. Получен ответ за запрос проверки связи ICMP.";
                case IPStatus.DestinationNetworkUnreachable:
                    return "Не удалось выполнить запрос проверки связи ICMP из-за недоступности сети, в которой находится конечный компьютер.";
                case IPStatus.DestinationHostUnreachable:
                    return "Не удалось выполнить запрос проверки связи ICMP из-за недоступности конечного компьютера.";
                case IPStatus.DestinationProhibited:
                    // In .NET, DestinationProhibited shares its numeric value with
                    // DestinationProtocolUnreachable, so the reply's address family picks the
                    // meaning: IPv4 means protocol unreachable, and anything else means the ICMPv6
                    // administrative prohibition.
                    if (reply.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return "Не удалось выполнить запрос проверки связи ICMP из-за недоступности компьютера назначения, поскольку он не поддерживает протокол, по которому передается пакет.";
                    }
                    return "Не удалось выполнить запрос проверки связи ICMPv6 из-за административного запрета связи с конечным компьютером.";
                case IPStatus.DestinationPortUnreachable:
                    return "Не удалось выполнить запрос проверки связи ICMP из-за недоступности порта на конечном компьютере.";
                case IPStatus.NoResources:
                    return "Не удалось выполнить запрос проверки связи ICMP из-за нехватки сетевых ресурсов.";
                case IPStatus.BadOption:
                    return "Не удалось выполнить запрос проверки связи ICMP из-за наличия недопустимого параметра.";
                case IPStatus.HardwareError:
                    return "Не удалось выполнить запрос проверки связи ICMP из-за аппаратной ошибки.";
                case IPStatus.PacketTooBig:
                    return "Не удалось выполнить запрос проверки связи ICMP из-за того, что размер пакета с запросом превышает MTU узла.";
                case IPStatus.TimedOut:
                    return "Ответ на запрос проверки связи ICMP не был получен за отведенное время.";
                case IPStatus.BadRoute:
                    return "Не удалось выполнить запрос проверки связи ICMP из-за отсутствия допустимого маршрута между компьютером-источником и конечным компьютером.";
                case IPStatus.TtlExpired:
                    return "Не удалось выполнить запрос проверки связи ICMP из-за того, что срок жизни пакета стал равным нулю.";
                case IPStatus.TtlReassemblyTimeExceeded:
                    return "Не удалось выполнить запрос проверки связи ICMP из-за того, что пакет был разбит на фрагменты, не все из которых были получены за отведенное время.";
                case IPStatus.ParameterProblem:
                    return "Не удалось выполнить запрос проверки связи ICMP из-за проблем с заголовком пакета.";
                case IPStatus.SourceQuench:
                    return "Не удалось выполнить запрос проверки связи ICMP из-за того, что пакет был удален.";
                case IPStatus.BadDestination:
                    return "Сбой запроса проверки связи ICMP из-за того, что IP-адрес назначения не может получить запросы ICMP.";
                case IPStatus.DestinationUnreachable:
                    return "Не удалось выполнить запрос проверки связи ICMP из-за недоступности компьютера назначения, точная причина неизвестна.";
                case IPStatus.TimeExceeded:
                    return "Не удалось выполнить запрос проверки связи ICMP из-за того, что срок жизни пакета стал равным нулю, и он был удален маршрутизатором.";
                case IPStatus.BadHeader:
                    return "Не удалось выполнить запрос проверки связи ICMP из-за недопустимого заголовка.";
                case IPStatus.UnrecognizedNextHeader:
                    return "Не удалось выполнить запрос проверки связи ICMP из-за отсутствия распознаваемого значения в поле 'Next Header'.";
                case IPStatus.IcmpError:
                    return "Не удалось выполнить запрос проверки связи ICMP из-за ошибки протокола ICMP.";
                case IPStatus.DestinationScopeMismatch:
                    return "Не удалось выполнить запрос проверки связи ICMP из-за того, что адреса источника и назначения находятся в разных областях.";
                case IPStatus.Unknown:
                    return "Не удалось выполнить запрос проверки связи ICMP по неизвестной причине.";
                default:
                    return "Неизвестный статус.";
            }
        }

        /// <summary>
        /// Sends one synchronous ICMP echo and waits up to timeout milliseconds. An unanswered or
        /// rejected ping still returns a reply whose Status says so, paired with an empty string.
        /// Only a thrown exception, such as an unresolvable host, gives (null, exception text).
        /// </summary>
        public static (PingReply?, string) Ping(string host, int timeout = 5000)
        {
            // The Ping is disposed when either branch returns.
            using (var ping = new Ping())
            {
                try
                {
                    var reply = ping.Send(host, timeout);
                    return (reply,"");
                }
                catch (Exception ex)
                {
                    return (null,ex.ToString());
                }
            }
        }

        /// <summary>
        /// This is the client CheckTimeAsync actually uses. It queries NtpServer (the public NTP
        /// pool unless set otherwise) with a single 48-byte request and waits at most 5 seconds
        /// for a reply.
        /// </summary>
        public static class NtpClient
        {
            /// <summary>
            /// This field is public and mutable, so a new value affects every later call from any
            /// thread; Connect resolves the name again on each call.
            /// </summary>
            public static string NtpServer = "pool.ntp.org";
            private const int NtpPort = 123;
            /// <summary>
            /// Serves both as the socket's ReceiveTimeout and as the length of the delay raced
            /// against ReceiveAsync.
            /// </summary>
            private const int TimeoutMilliseconds = 5000;

            public static async Task<DateTime> GetNetworkTimeAsync()
            {
                var ntpData = new byte[48];
                ntpData[0] = 0x1B; // LI, Version, Mode (0x1B = LI=0, Version=3, Mode=3 - client mode)

                using (var udpClient = new UdpClient())
                {
                    // ReceiveTimeout governs synchronous receives; the awaited receive below is
                    // bounded by the Task.Delay race instead.
                    udpClient.Client.ReceiveTimeout = TimeoutMilliseconds;
                    // Connect on UDP sends nothing: it resolves the host and fixes the remote end
                    // so SendAsync needs no endpoint. Failures here are thrown as they are,
                    // outside the try below.
                    udpClient.Connect(NtpServer, NtpPort);

                    // Отправка запроса на сервер
                    await udpClient.SendAsync(ntpData, ntpData.Length);

                    // Ожидание ответа от сервера с учетом таймаута
                    UdpReceiveResult receiveResult;
                    try
                    {
                        var receiveTask = udpClient.ReceiveAsync();
                        var timeoutTask = Task.Delay(TimeoutMilliseconds);

                        // WhenAny does not throw, and whichever task finishes first decides
                        // between a timeout and reading the datagram. When the delay wins, the
                        // pending receive is ended by disposing the client as the exception leaves
                        // the using block.
                        var completedTask = await Task.WhenAny(receiveTask, timeoutTask);
                        if (completedTask != receiveTask)
                        {
                            throw new TimeoutException("Не удалось получить ответ от NTP-сервера.");
                        }

                        // The task is already complete, so Result returns without blocking.
                        receiveResult = receiveTask.Result;
                    }
                    catch (SocketException ex)
                    {
                        // A SocketException caught here is rethrown as a TimeoutException, with
                        // the original kept as the inner exception.
                        throw new TimeoutException("UDP ошибка: " + ex.Message, ex);
                    }

                    ntpData = receiveResult.Buffer;
                }

                // Проверка полученных данных
                if (ntpData.Length < 48)
                {
                    // Offsets 40 to 47 are read below, so a shorter datagram is rejected before
                    // BitConverter could read past its end.
                    throw new Exception("Некорректный ответ от NTP-сервера.");
                }

                // Поля времени содержат 32-битные секунды и 32-битные доли секунды
                ulong intPart = BitConverter.ToUInt32(ntpData, 40);
                // Offset 40 starts the transmit timestamp, the server's time when the reply left
                // it.
                ulong fractPart = BitConverter.ToUInt32(ntpData, 44);

                // NTP использует формат big-endian, поэтому поменяем порядок байт
                intPart = SwapEndianness(intPart);
                fractPart = SwapEndianness(fractPart);

                // Секунды с 1 января 1900 года переводим в секунды с 1 января 1970 года
                var seconds = intPart - 2208988800UL;
                // With a fraction of 0x40000000 this gives 1073741824 * 1000 / 4294967296 = 250
                // ms.
                var milliseconds = fractPart * 1000d / 0x100000000L;

                // Преобразуем в DateTime
                var networkTime = DateTime.UnixEpoch.AddSeconds(seconds).AddMilliseconds(milliseconds);
                // UnixEpoch has Kind Utc, so the result is a UTC instant, which is what
                // CheckTimeAsync compares with DateTime.UtcNow.
                return networkTime;
            }

            /// <summary>
            /// This is the same byte reversal as the outer helper; NtpClient calls this copy.
            /// </summary>
            private static uint SwapEndianness(ulong x)
            {
                return (uint)(((x & 0x000000ff) << 24) +
                              ((x & 0x0000ff00) << 8) +
                              ((x & 0x00ff0000) >> 8) +
                              ((x & 0xff000000) >> 24));
            }

        }
    }
}
