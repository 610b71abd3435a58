/*
 * Reads download progress from a local TCP endpoint on a separate thread. It keeps the latest
 * speed and total length, which other code reads through the two properties. Each call to Connect
 * starts a new thread.
 */
using UnityEngine;
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Threading;

public class TorrentDownloader
{
    long speedInByte;
    long downloadTotalLen;

    public TorrentDownloader()
    {
    }

    public long DownloadSpeed
    {
        get { return speedInByte; }
    }

    public long DownloadTotalSize
    {
        get { return downloadTotalLen; }
    }

    public void Connect()
    {
        Thread thr = new Thread(Work);
        thr.Start();
    }

    void Work()
    {
        try
        {
            int port = 31001;
            string host = "127.0.0.1";    //服务器端ip地址
            IPAddress ip = IPAddress.Parse(host);
            IPEndPoint ipe = new IPEndPoint(ip, port);//把ip和端口转化为IPEndPoint实例
            //连接套接字
            using Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            sock.Connect(ipe);
            byte[] data=new byte[1024];
            while (sock.Connected)
            {
                // Each received chunk is read as ASCII in the form speed_total, so "1024_2048"
                // sets the speed to 1024 and the total to 2048. A field that does not parse keeps
                // its earlier value. A chunk with no '_' throws on fields[1] after the speed is
                // stored, and the general catch then ends the thread.
                int recv = sock.Receive(data, data.Length, 0);
                if (recv <= 0)
                {
                    break;
                }
                string downdata = System.Text.Encoding.ASCII.GetString(data, 0, recv);

                string[] fields = downdata.Split('_');
                long recv_temp = 0;
                if (long.TryParse(fields[0], out recv_temp))
                {
                    speedInByte = recv_temp;
                }
                if (long.TryParse(fields[1], out recv_temp))
                {
                    downloadTotalLen = recv_temp;
                }
                Debug.Log("Speed:" + speedInByte);
                Debug.Log("leng:" + downloadTotalLen);
            }
            // Reached only on a normal close; after an exception the socket is only disposed.
            sock.Shutdown(SocketShutdown.Both);
            sock.Close();
        }
        catch (SocketException ex)
        {
            Debug.LogError(ex);
        }
        catch (Exception defaultEx)
        {
            Debug.LogError(defaultEx);
        }
    }
}
