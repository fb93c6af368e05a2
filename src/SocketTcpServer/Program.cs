/*
 * Runs one of three roles of a small UDP file service, chosen at the console: a client, a nameNode
 * that issues tokens and lists files, or a dataNode that averages the numbers in a file. All
 * traffic is UTF-16 text datagrams. Each request names its reply address in mip:/mp: fields, and
 * each server reply starts with "IP:порт", which servers use to tell replies from requests. A
 * client gets a token from the nameNode, asks it which directories hold files with a given first
 * letter, and then sends a do request straight to a dataNode. The dataNode checks the token with
 * the nameNode through an access request before it reads the file and answers the client.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace SocketTcpServer
{
    class Program
    {
        /// <summary>
        /// Prompts for the role and endpoints, then runs either the client command loop until exit
        /// or the server receive loop until the process ends.
        /// </summary>
        static void Main(string[] args)
        {
            string prt_cl = "";
            string ip_cl = "";
            string ip_di = "";
            string prt_cli = "8009";
            // Issued tokens and the client ports they were issued for, kept as parallel arrays
            // with the newest entry at index 0; lookups scan only indices 0 to 9, and index 10
            // only receives the entry pushed out by each shift.
            int[] tarray = new int[11];
            int[] portarray = new int[11];

            // Drops the first five characters of config.txt, such as "path=", so the rest is the
            // base directory; names like "fs1" are appended directly, so it needs a trailing
            // slash, and a file shorter than five characters throws here before any prompt.
            string path = File.ReadAllText("config.txt", Encoding.ASCII).Substring(5);
            // Zero marks an empty slot, which no issued token equals because issued tokens run
            // from 100 to 998.
            for(int i=0;i<10;i++)
            {
                tarray[i] = 0;
                portarray[i] = 0;
            }
            string prt_nn = "8005";
            string prt_dn = "8007";
            string ip_nn = "127.0.0.1";
            string ip_dn = "127.0.0.1";
            string ip_cln = "127.0.0.1";
            string serverID;
            // The dataNode number; it picks which fsN directory a dataNode lists and which files
            // it will serve.
            int num = 1;
            Console.WriteLine("Запустить клиента - c, dataNode - d, nameNode (по умолчанию) - n:");
            serverID = Console.ReadLine();
            // An empty answer means nameNode; answers other than c still run the server branch,
            // where role checks compare with "n" and "d".
            if (serverID == "") serverID = "n";
            int prt_cl_int = 8005;
            int prt_di_int = 8007;
            int prt_cli_int = 8009;

            if (serverID == "c")
            {
                Console.WriteLine("Введите номер порта клиента , по умолчанию 8009:");
                prt_cl = Console.ReadLine();
                if (prt_cl != "") prt_cli = prt_cl;
                // Nothing catches a parse failure at this point, so a non-numeric port ends the
                // program.
                prt_cli_int = Int32.Parse(prt_cli);
                Console.WriteLine("Введите IP-адрес клиента, по умолчанию 127.0.0.1:");
                ip_di = Console.ReadLine();
                if (ip_di != "") ip_cln = ip_di;
                Console.WriteLine("Введите номер порта nameNode, по умолчанию 8005.");
                prt_cl = Console.ReadLine();
                if (prt_cl != "") prt_nn = prt_cl;
                Console.WriteLine("Введите IP-адрес nameNode, по умолчанию 127.0.0.1:");
                ip_cl = Console.ReadLine();
                if (ip_cl != "") ip_nn = ip_cl;
            }
            else
            {
                // Both server roles share this prompt; the answer is applied below per role, and
                // an empty answer falls back to 8007 for d and 8005 otherwise.
                Console.WriteLine("Введите номер порта " + serverID + ", по умолчанию 8005 для NN или 8007 для DN.");
                prt_cl = Console.ReadLine();
                if (serverID == "d")
                {
                    Console.WriteLine("Введите номер dataNode (1 - 6,  по умолчанию 1):");
                    string num_s = Console.ReadLine();
                    if (num_s != "")
                    {
                        // num must match the digit in fsN paths, for example 2 for files under
                        // fs2, or do requests answer "File does not exist."
                        num = Int32.Parse(num_s);
                    }
                    if (prt_cl != "")
                    {
                        prt_dn = prt_cl;
                        prt_cl_int = Int32.Parse(prt_dn);
                    }
                    else
                    {
                        prt_cl_int = Int32.Parse(prt_dn);
                    }
                }
                else
                {
                    if (prt_cl != "")
                    {
                        prt_nn = prt_cl;
                        prt_cl_int = Int32.Parse(prt_nn);
                    }
                    else
                    {
                        prt_cl_int = Int32.Parse(prt_nn);
                    }
                }
                Console.WriteLine("Порт " + prt_cl_int+ " Введите IP-адрес " + serverID + ", по умолчанию 127.0.0.1:");
                ip_cl = Console.ReadLine();
                // For either server role the entered IP goes into ip_nn, which from here on is
                // this server's bind address and the address it reports in every reply header.
                if (ip_cl != "") ip_nn = ip_cl;
    }
            if (serverID == "c")
            {
                // Any exception in the loop, such as a bad IP or a socket error, ends the client
                // session after its message is printed.
                try
                {
                    // адрес и порт сервера, к которому будем подключаться
                    IPEndPoint ipPointSendto = new IPEndPoint(IPAddress.Parse(ip_nn), Int32.Parse(prt_nn));
                    // Replies arrive on this bound endpoint, not on the sending socket, because
                    // servers answer the address written in a command's mip:/mp: fields; those
                    // fields should name this IP and port.
                    IPEndPoint ipPointRecvfrom = new IPEndPoint(IPAddress.Parse(ip_cln), prt_cli_int);
                    // создаем сокет
                    Socket socketSendto = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    Socket socketRecvfrom = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    // Only a starting value for ReceiveFrom, which overwrites it with the sender
                    // of each reply.
                    EndPoint srcpoint = new IPEndPoint(IPAddress.Parse(ip_nn), prt_cl_int);
                    Console.WriteLine("Слушаю порт " + prt_cli_int);
                    socketRecvfrom.Bind(ipPointRecvfrom);
                    string command, datanode;
                    do
                    {
                        Console.Write("Введите команду (token, get, do, help, exit):");
                        command = Console.ReadLine();
                        // отправляем данные
                        if (command == "help")
                        {
                            Console.WriteLine("Примеры: свед.об узлах get a 123 mip:127.0.0.1 mp:8009;\ntoken mip:127.0.0.1 mp:8009\n" +
                                              "обраб. файла do fs1/a1.txt tkn:123 ip:127.0.0.1 port:8005 mip:127.0.0.1 mp:8009" + "\n" +
                                              "для всех окон порты должны быть свои; нельзя путать порты\n" +
                                              "В файле config.txt должен быть указан путь к файлам, например path=D:/tmp/maobd/ ");
                        }
                        else
                        {
                            // Servers decode only the first 192 bytes of a datagram, so only the
                            // first 96 characters of a command are seen.
                            byte[] data = Encoding.Unicode.GetBytes(command);
                            // Commands beginning with "do" go to a dataNode instead of the
                            // nameNode, and its reply reaches socketRecvfrom because the command's
                            // mip:/mp: fields point there.
                            if (command.IndexOf("do") == 0)
                            {
                                Console.WriteLine("Введите номер порта dataNode, по умолчанию 8007.");
                                datanode = Console.ReadLine();
                                if (datanode != "") prt_dn = datanode;
                                prt_di_int = Int32.Parse(prt_dn);
                                Console.WriteLine("Введите IP-адрес dataNode, по умолчанию 127.0.0.1:");
                                ip_di = Console.ReadLine();
                                if (ip_di != "") ip_dn = ip_di;
                                EndPoint ipPointdi = new IPEndPoint(IPAddress.Parse(ip_dn), prt_di_int);
                                Socket socketdn = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                                string ts_s= "1001";
                                int t_off = command.IndexOf("tkn:");
                                // Takes the three characters after "tkn:"; with no "tkn:" IndexOf
                                // gives -1, so characters 3 to 5 of the command are taken instead.
                                ts_s = command.Substring(t_off+4, 3);
                                byte[] datadn = Encoding.Unicode.GetBytes(command);
                                // A fresh unbound socket is used only to send the command; the
                                // reply is awaited on the bound listener.
                                int bytes = socketdn.SendTo(datadn, ipPointdi);
                                // получаем ответ
                                datadn = new byte[256]; // буфер для ответа
                                StringBuilder builder = new StringBuilder(); // для получения данных
                                bytes = 0; // количество полученных байт
                                EndPoint fromPointdn = new IPEndPoint(IPAddress.Any, 0);

                                // Blocks until any datagram reaches the client port; whatever
                                // arrives first is shown as the answer.
                                bytes = socketRecvfrom.ReceiveFrom(datadn, ref fromPointdn);
                                // Decodes a fixed 192 bytes, or 96 UTF-16 characters, whatever the
                                // received count; unfilled buffer bytes are zero and print as null
                                // characters, and longer replies are cut at 96 characters.
                                builder.Append(Encoding.Unicode.GetString(datadn, 0, 192));
                                Console.WriteLine("ответ сервера: " + builder.ToString());
                                socketdn.Close();
                            }
                            else
                            {
                                if (command != "exit")
                                {
                                    // token, get and any other non-do commands go to the nameNode.
                                    int bytes = socketSendto.SendTo(data, ipPointSendto);
                                    Console.WriteLine(String.Format("Отправлено {0} байт", bytes));
                                    // получаем ответ
                                    data = new byte[256]; // буфер для ответа
                                    StringBuilder builder = new StringBuilder(); // для получения данных
                                    bytes = 0; // количество полученных байт

                                    bytes = socketRecvfrom.ReceiveFrom(data, ref srcpoint);
                                    builder.Append(Encoding.Unicode.GetString(data,0,192));
                                    Console.WriteLine("ответ сервера: " + builder.ToString());
                                }
                            }
                        }
                    } while (command != "exit");

                    socketSendto.Close();
                    socketRecvfrom.Close();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
                // Waits for a key so the console stays open after exit or an error.
                Console.Read();
            }

            else // серверы - порты и IP заданы
            {
                // адрес и порт сервера
                EndPoint ipPointRecvfrom = new IPEndPoint(IPAddress.Parse(ip_nn), prt_cl_int);
                // Replies go to ipPointNext, which starts as this server's own address and is
                // replaced by token, by access and get on a nameNode, and by do on a dataNode;
                // help and unrecognized requests reuse the last address set. A reply a server
                // sends to itself starts with "IP", so it is not answered.
                EndPoint ipPointNext = new IPEndPoint(IPAddress.Parse(ip_nn), prt_cl_int);
                //слушатель интерфейса:
                Socket socketRecvfrom = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // передача
                Socket socketSendto = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                try
                {
                    FileInfo[] files;
                    // Row i describes directory fs(i+1): column 0 holds the file count as text and
                    // columns 1 to 14 hold the names, so a directory must hold at most 14 files.
                    string[,] fil_arr = new string[6, 15];
                    for (int i = 0; i < 6; i++)
                    {
                        // A nameNode lists all six fsN directories and a dataNode lists only its
                        // own; a missing directory throws into the outer handler, which closes
                        // both sockets before the port is bound.
                        if (serverID == "n" | num == i + 1)
                        {
                            DirectoryInfo fsInfo = new DirectoryInfo(path + "fs" + (i + 1));
                            files = fsInfo.GetFiles();
                            fil_arr[i, 0] = "" + (files.Length);
                            string str_f = "";
                            for (int j = 1; j <= files.Length; j++)
                            {
                                fil_arr[i, j] = files[j - 1].Name;
                                str_f = str_f + fil_arr[i, j] + " ";

                            }
                            Console.WriteLine("Directory " + fsInfo.Name + "; files: " + str_f);
                        }
                    }

                    Console.WriteLine("Слушаю порт " + prt_cl_int);
                    socketRecvfrom.Bind(ipPointRecvfrom);
                    Console.WriteLine("Сервер " + serverID + " запущен. Ожидание подключений...");
                    // Each pass handles one datagram, and the inner try keeps one malformed
                    // request from ending the loop.
                    while (true) try
                    {
                        StringBuilder builder = new StringBuilder();
                        int bytes = 0; // количество полученных байт
                        byte[] datai = new byte[256]; // буфер для получаемых данных
                        string retmess = "";
                        EndPoint remotePoint = new IPEndPoint(IPAddress.Any, 0);
                        int bytesr = 0;
                        // получаем ответ
                        bytesr = socketRecvfrom.ReceiveFrom(datai, ref remotePoint);
                        // A short datagram leaves trailing null characters in the text, so fields
                        // read to the end of the text, such as mp: in token and get and hep: in
                        // access, end with those nulls.
                        builder.Append(Encoding.Unicode.GetString(datai, 0, 192));
                        // Text starting with "IP" is a reply from another server; it is neither
                        // logged here nor answered at the end, so servers do not bounce replies
                        // back and forth.
                        if (builder.ToString().IndexOf("IP") != 0) Console.WriteLine(DateTime.Now.ToShortTimeString() + ": " + builder.ToString());

                        int pn, pn2;
                        RandomNumberGenerator r = RandomNumberGenerator.Create();

                        // A keyword counts only at index 0 of the text; the checks run one after
                        // another, not as else-if, and all lead to the single reply at the end.
                        pn = builder.ToString().IndexOf("help");
                        if (pn == 0)
                        {
                            retmess = "Примеры: свед.об узлах get a 123;" +
                                    "\ntoken mip:127.0.0.1 mp:8009\n" + 
                                    "обраб. файла do fs1/a1.txt tkn:123 ip:127.0.0.1 port:8005 mip:127.0.0.1 mp:8009";
                        }
                        pn = builder.ToString().IndexOf("token");
                        if (pn == 0)
                        {
                            pn = builder.ToString().IndexOf("mp:");
                            prt_cl = builder.ToString().Substring(pn + 3);
                            pn2 = builder.ToString().IndexOf("mip:");
                            ip_cl = builder.ToString().Substring(pn2 + 4, pn - 5 - pn2);
                            ipPointNext = new IPEndPoint(IPAddress.Parse(ip_cl), Int32.Parse(prt_cl));
                            // Only a nameNode records a token; a dataNode just sets the reply
                            // address and answers with an empty result.
                            if (serverID == "n"){ 
                                // Shifts both arrays one slot right, counting down from 9 so that
                                // no entry is overwritten before it moves, which frees index 0 for
                                // the new token.
                                for(int j = 9; j >= 0;j--)
                                {
                                    tarray[j+1] = tarray[j];
                                    portarray[j+1] = portarray[j];

                                }
                                byte[] rnd = new byte[4];
                                r.GetBytes(rnd);
                                // Maps four random bytes to 100 + (value mod 899), a token from
                                // 100 to 998; a random value of 1000 gives 100 + 101 = 201. Three
                                // digits matter because get, access and do read the token as
                                // exactly three characters.
                                tarray[0] = 100 + (int)(BitConverter.ToUInt32(rnd, 0) % 899);
                                // The token is bound to the client's reply port, not its IP; later
                                // checks require the same token and port pair.
                                portarray[0] = Int32.Parse(prt_cl);
                                retmess = tarray[0].ToString();
                           }
                        }
                        pn = builder.ToString().IndexOf("access");
                        // access T mip:A mp:P hep:H comes from a dataNode: T is the client's
                        // token, A:P is the dataNode endpoint for the reply, and H is the client
                        // port the token must belong to.
                        if (pn == 0 & serverID == "n")
                        {
                            int offset = builder.ToString().IndexOf("hep:");
                            int prt_hep = Int32.Parse(builder.ToString().Substring(offset+4));
                            string acc = "denied";
                            int offset_tkn = builder.ToString().IndexOf("access");
                            
                            int tkn = 1001;
                            int port = 8007;
                            string tkn_ip = "127.0.0.1";
                            int offset2;
                            try
                            {
                                // Reads three characters after "access "; on failure 1001 stays,
                                // which no issued token equals, and the error text is put in front
                                // of the result.
                                tkn = Int32.Parse(builder.ToString().Substring(offset_tkn + 7, 3));
                            }
                            catch (Exception e)
                            {
                                retmess = " нет токена ";
                            }
                            // Grants when any of the ten recent slots holds both this token and
                            // this client port; token 123 issued for port 8009 matches only
                            // "access 123 ... hep:8009".
                            for(int j=0;j<10;j++)
                            {
                                if(tkn==tarray[j] & prt_hep == portarray[j])
                                    acc = "granted";
                            }
                            retmess = retmess + acc;

                            offset2 = builder.ToString().IndexOf("mp:");
                            try
                            {
                                // Reads exactly five characters after "mp:", so "8007 " is parsed
                                // with its trailing space, which Int32.Parse accepts; a failure
                                // replaces the whole result text.
                                port = Int32.Parse(builder.ToString().Substring(offset2 + 3, 5));
                            }
                            catch (Exception e)
                            {
                                retmess = " неверный порт";
                            }
                            tkn_ip = "127.0.0.1";
                            offset = builder.ToString().IndexOf("mip:");
                            try
                            {
                                // The IP runs from after "mip:" to the space before "mp:", with
                                // length offset2 - offset - 5; an empty field falls back to
                                // 127.0.0.1.
                                tkn_ip = builder.ToString().Substring(offset + 4, offset2 - offset - 5);
                                if (tkn_ip == "") tkn_ip = "127.0.0.1";
                            }
                            catch (Exception e4)
                            {
                                retmess = " неверный IP";
                            }
                            // The answer goes to the dataNode endpoint named in the request, not
                            // to the sender address of the datagram.
                            ipPointNext = new IPEndPoint(IPAddress.Parse(tkn_ip), port);
                        }
                        pn = builder.ToString().IndexOf("do");
                        // do PATH tkn:T ip:NA port:NP mip:CA mp:CP asks a dataNode to check token
                        // T with the nameNode at NA:NP and then answer the client at CA:CP.
                        if (pn == 0 & serverID == "d")
                        {
                            pn = builder.ToString().IndexOf("mp:");
                            // Takes exactly five characters after "mp:"; this string becomes the
                            // hep: field sent to the nameNode and the port of the reply endpoint.
                            prt_cl = builder.ToString().Substring(pn + 3, 5);
                            pn2 = builder.ToString().IndexOf("mip:");
                            ip_cl = builder.ToString().Substring(pn2 + 4, pn - 5 - pn2);
                            int nn_port = 8005;
                            pn2 = builder.ToString().IndexOf("port:");
                            try
                            {
                                 // Exactly four characters are read after "port:", so only
                                 // four-digit nameNode ports such as 8005 work here; a failure
                                 // leaves 8005.
                                 nn_port = Int32.Parse(builder.ToString().Substring(pn2 + 5, 4));
                            }
                            catch (Exception e)
                            {
                                retmess = " неверный порт";
                            }
                            string nn_ip = "127.0.0.1";
                            int offset = builder.ToString().IndexOf("ip:");
                            try
                            {
                                // The first "ip:" in a do command is the nameNode field, because
                                // it comes before "mip:"; its length pn2 - offset - 4 runs up to
                                // the space before "port:".
                                nn_ip = builder.ToString().Substring(offset + 3, pn2 - offset - 4);
                                if (nn_ip == "") nn_ip = "127.0.0.1";
                            }
                            catch (Exception e)
                            {
                                retmess = " неверный IP";
                            }
                            int nn_tkn = 1001;
                            int nn_offst = builder.ToString().IndexOf("tkn:");
                            try
                            {
                                // Takes the token after "tkn:" and the path between "do " and "
                                // tkn:"; for "do fs1/a1.txt tkn:123", tkn: is at 14, so the path
                                // is Substring(3, 10), "fs1/a1.txt". A failure replaces the path
                                // with the error text.
                                nn_tkn = Int32.Parse(builder.ToString().Substring(nn_offst + 4, 3));
                                retmess = builder.ToString().Substring(3, nn_offst - 4);
                            }
                            catch (Exception e)
                            {
                                retmess = " неверный token";
                            }
                            string acc = "";
                            try
                            {
                                EndPoint nnpoint = new IPEndPoint(IPAddress.Parse(nn_ip), nn_port);
                                string reqstr = "";
                                Socket socketnn = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                                // Names this dataNode's own bind IP and port for the reply, and
                                // gives the client port as hep:, because tokens are stored per
                                // client port.
                                reqstr = "access " + nn_tkn.ToString() + " mip:" + ip_nn + " mp:" + prt_cl_int.ToString() + " hep:" + prt_cl;
                                byte[] datann = Encoding.Unicode.GetBytes(reqstr);
                                bytes = socketnn.SendTo(datann, nnpoint);
                                // получаем ответ
                                datann = new byte[256]; // буфер для ответа
                                StringBuilder builder2 = new StringBuilder(); // для получения данных
                                remotePoint = new IPEndPoint(IPAddress.Any, 0);
                                // Waits on the same listening socket that takes requests, so
                                // whichever datagram arrives first, even a new request, is taken
                                // as the nameNode answer.
                                bytesr = socketRecvfrom.ReceiveFrom(datann, ref remotePoint);
                                builder2.Append(Encoding.Unicode.GetString(datann, 0, 192));
                                acc = builder2.ToString();
                                Console.WriteLine("ответ сервера: " + builder2.ToString());
                                // If anything above threw, this line is skipped and ipPointNext
                                // keeps its previous value.
                                ipPointNext = new IPEndPoint(IPAddress.Parse(ip_cl), Int32.Parse(prt_cl));
                                socketnn.Close();
                            }
                            catch (Exception e1)
                            {
                                Console.WriteLine(e1.Message);
                            }
                            // Without "granted", retmess still holds the file path or an error
                            // text and is sent back as it is.
                            pn = acc.IndexOf("granted");
                            if (pn >= 0)
                            {
                                string filename = path + retmess;
                                // Character 2 of the path is the digit in fsN, for example '1' in
                                // "fs1/a1.txt", and it must equal num, so a dataNode serves only
                                // files from its own directory.
                                bool filex = num.ToString() == retmess.Substring(2, 1) & File.Exists(filename);
                                if (filex)
                                {
                                    FileStream fs = new FileStream(filename, FileMode.Open);
                                    StreamReader streamReader = new StreamReader(fs);
                                    long ct = 0;
                                    float val = 0, summ = 0;
                                    // Each line is parsed by Convert.ToSingle with the current
                                    // culture's number format; lines that fail to parse are
                                    // skipped.
                                    do
                                    {
                                        try
                                        {
                                            val = Convert.ToSingle(streamReader.ReadLine());
                                            summ = summ + val;
                                            ct++;
                                        }
                                        catch(Exception ez)
                                        {

                                        }
                                    } while (!streamReader.EndOfStream);
                                    streamReader.Close();
                                    // The result is count:mean; lines holding 1, 2 and 6 give
                                    // "3:3".
                                    if (ct > 0) retmess = ct.ToString() + ":" + (summ / ct).ToString();
                                }
                                else retmess = " File does not exist.";
                            }
                        }
                        // get L T mip:A mp:P asks which directories hold files whose names begin
                        // with the letter L.
                        pn = builder.ToString().IndexOf("get");
                        if (pn == 0 & serverID=="n")
                        {
                            pn = builder.ToString().IndexOf("mp:");
                            prt_cl = builder.ToString().Substring(pn + 3);
                            pn2 = builder.ToString().IndexOf("mip:");
                            ip_cl = builder.ToString().Substring(pn2 + 4, pn - 5 - pn2);
                            ipPointNext = new IPEndPoint(IPAddress.Parse(ip_cl), Int32.Parse(prt_cl));
                            try
                            {
                                // Fixed positions: the letter is character 4 and the token is
                                // characters 6 to 8, so "get a 123 ..." yields 'a' and 123, and
                                // the arguments must be separated by single spaces.
                                string first_char = builder.ToString().Substring(4, 1);
                                try
                                {
                                    int tkn = Int32.Parse(builder.ToString().Substring(6, 3));
                                    int tkn_is_good = 0;
                                    for(int j = 0; j < 10;j++)
                                    {
                                        // The token must have been issued for the same port that
                                        // this request names in mp:.
                                        if (tkn == tarray[j] & portarray[j] == Int32.Parse(prt_cl))
                                            tkn_is_good = 1;
                                    }
                                    if (tkn_is_good == 1)
                                    {
                                        // For each directory appends " nN", and for each matching
                                        // file " f" plus the second character of its name; with
                                        // fs1 holding a1.txt and a2.txt and the other directories
                                        // holding no a-files, letter a gives " n1 f1 f2 n2 n3 n4
                                        // n5 n6".
                                        for (int i = 0; i < 6; i++)
                                        {
                                            retmess = retmess + " n" + (i + 1);
                                            for (int j = 1; j <= Int32.Parse(fil_arr[i, 0]); j++)
                                            {
                                                if (fil_arr[i, j].Substring(0, 1) == first_char)
                                                {
                                                    retmess = retmess + " f" + fil_arr[i, j].Substring(1, 1);
                                                }
                                            }
                                        }
                                    }
                                    else retmess = " токен неверный";
                                }
                                catch (Exception ex1)
                                {
                                    retmess = " нет аргумента 2";
                                }
                            }
                            catch (Exception ex1)
                            {
                                retmess = " нет аргумента 1";
                            }
                        }
                        // отправляем ответ
                        string message = "IP:порт " + ip_nn + ":" + prt_cl_int + " " + retmess;
                        datai = Encoding.Unicode.GetBytes(message);
                        if (builder.ToString().IndexOf("IP") != 0) bytes = socketSendto.SendTo(datai, ipPointNext);

                    } // main cycle
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
                // The receive loop catches its own exceptions, so these lines run only after the
                // listing or the bind fails.
                socketSendto.Close();
                socketRecvfrom.Close();
            }
        }
    }
}
