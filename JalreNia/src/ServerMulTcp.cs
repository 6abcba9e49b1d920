/*
 * Receives files over TCP and stores them in a directory set by the static path field. The
 * constructor binds a socket to the given port on all IPv4 interfaces and calls StartListener,
 * which loops accepting clients, so a successful constructor call does not return. Each accepted
 * socket gets "ACCEPT" and is handed to HandleDeivce on its own thread. HandleDeivce collects one
 * length-prefixed frame, writes its data to a file under path, and replies "RECEIVED" or "FAIL".
 * When the received name matches clsInfo.outstrFileDownload, the file is also copied into
 * clsInfo.outresourceDownloadHandle and renamed there to clsInfo.outstrFileUpdated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.Diagnostics;

namespace JalreNia
{
   internal class ServerMulTcp
   {
      private IPEndPoint endIP;
      private Socket sock;

      /// <summary>
      /// Directory prefix for every received file; it is read by handler threads, so it has to be
      /// assigned before clients connect.
      /// </summary>
      public static string path;
      public static int a;
      /// <summary>
      /// Thread-static, so each handler thread parses into its own copy and outfNameRcvEgas returns
      /// the name last parsed on the calling thread, or null on a thread that has handled none.
      /// </summary>
      [ThreadStatic]
      private static string fName;

      private ClsAppInfo clsInfo = new ClsAppInfo();
      private ClsEventLog Eventlog = new ClsEventLog();
      private ErrorLogger Errorlog = new ErrorLogger();

      
      /// <summary>
      /// Holds one lock object per file name, created on first request by GetLock.
      /// </summary>
      private Dictionary<string, object> _locks = new Dictionary<string, object>();


      public static string outfNameRcvEgas
      {
         get
         {
            return fName;
         }
      }
      /// <summary>
      /// Blocks inside StartListener for as long as accepting succeeds; only a SocketException lets
      /// it return.
      /// </summary>
      public ServerMulTcp(int port)
      {
         try
         {
            endIP = new IPEndPoint(IPAddress.Any, port);
            sock = new Socket(System.Net.Sockets.AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
            sock.Bind(endIP);
            StartListener(port);
         }
         catch(SocketException e)
         {
            Errorlog.WriteToErrorLog("ServerMulTcp open port false", e.Message, e.StackTrace, e.Source);
            sock.Close();
         }
         
      }

      ~ServerMulTcp()
      {

      }

      /// <summary>
      /// Listen is called with a backlog of 100 before every Accept; the loop only ends when a
      /// SocketException escapes it.
      /// </summary>
      public void StartListener(int port)
      {
         try
         {
            while (true)
            {
               sock.Listen(100);
               Eventlog.WriteToEventlog("Start listen, receive file from Egas", "tcp", "", false);
               Socket deviceSock = sock.Accept();
               deviceSock.Send(Encoding.ASCII.GetBytes("ACCEPT"));
               deviceSock.SendTimeout = 10000;
               deviceSock.ReceiveTimeout = 10000;

               // One new thread per connection, so HandleDeivce runs concurrently for different
               // clients.
               ParameterizedThreadStart pts = new ParameterizedThreadStart(HandleDeivce);

               Thread t = new Thread(pts);

               t.Start(deviceSock);
            }
         }
         catch (SocketException tcpEx)
         {
            Errorlog.WriteToErrorLog("Listen false", tcpEx.Message, tcpEx.StackTrace, tcpEx.Source);
         }
      }

      /// <summary>
      /// Thread-static result of the current handler thread, sent back to the client as the reply,
      /// so concurrent handlers do not overwrite each other's reply.
      /// </summary>
      [ThreadStatic]
      public static string MessageCurrent;
      /// <summary>
      /// Shared by all threads and set to true only after an update file is copied and renamed;
      /// nothing here sets it back to false.
      /// </summary>
      public static bool receiveFromEgas = false;

      public void HandleDeivce(Object obj)
      {

         Socket deviceSock = (Socket)obj;
         try
         {
            // Scratch buffer of 5,120,000 bytes allocated per connection; each Receive reads at
            // most that many bytes.
            Byte[] buffer = new byte[5120000];

            List<byte> receivedBytes = new List<byte>();
            byte[] receivedBytesCt;
            bool received = false;
            DateTime dtRev = DateTime.UtcNow;
            while (!received)
            {
               if (deviceSock.Connected)
               {

                  // With ReceiveTimeout at 10 seconds, a silent client makes Receive throw, which
                  // lands in the outer catch and closes the socket without a reply.
                  int len = deviceSock.Receive(buffer);

                  byte[] HandleReceived = new byte[len];
                  System.Array.Copy(buffer, HandleReceived, len);

                  receivedBytes.AddRange(HandleReceived);

                  // The whole accumulated list is copied again after each read, so the header
                  // checks below always see the stream from its first byte.
                  receivedBytesCt = receivedBytes.ToArray();
                  int bytesReceived = receivedBytesCt.Length;
                  bool writeFile = true;
                  int nameLen = bytesReceived >= 4 ? BitConverter.ToInt32(receivedBytesCt, 0) : 0;
                  // Frame layout is a 4-byte name length, the ASCII name, a 4-byte data length,
                  // then the data, with both lengths in the machine's byte order. For example, the
                  // name "a.txt" with 3 data bytes gives nameLen 5, a complete header at 4 + 5 + 4
                  // = 13 bytes, dataLen read at offset 9, and a complete frame at 16 bytes.
                  bool headerReceived = bytesReceived >= 4 + nameLen + 4;

                  fName = headerReceived ? Encoding.ASCII.GetString(receivedBytesCt, 4, nameLen) : "";

                  int dataLen = headerReceived ? BitConverter.ToInt32(receivedBytesCt, 4 + nameLen) : 0;

                  // Needs an exact match, so a client that sends more bytes than dataLen never
                  // completes and is ended by the 8-second check.
                  if (headerReceived && (dataLen == bytesReceived - 4 - nameLen - 4))
                  {
                     received = true;
                     // Rejects empty names, "." and "..", and names holding path separators or
                     // other invalid characters, which keeps the write inside path.
                     if (!IsPlainFileName(fName))
                     {
                        writeFile = false;
                        MessageCurrent = "FAIL";
                        Eventlog.WriteToEventlog("Fail Receive File from Egas", "tcp", "", false);
                     }
                     else if (File.Exists(path + "\\" + fName))
                     {
                        // The earlier copy is deleted first because the write below opens with
                        // FileMode.Append and would otherwise add the new data after the old
                        // content.
                        if (deletefile2(path + "\\" + fName))
                        {
                           writeFile = true;
                        }
                        else
                        {
                           writeFile = false;
                           MessageCurrent = "FAIL";
                           Eventlog.WriteToEventlog("Fail Receive File from Egas", "tcp", "", false);

                        }
                     }
                     if (writeFile)
                     {
                        using (BinaryWriter writer = new BinaryWriter(File.Open(path + "/" + fName, FileMode.Append)))
                        {
                           writer.Write(receivedBytesCt, 4 + nameLen + 4, dataLen);
                        }
                        // Update path: copy the file into the handle directory, delete the
                        // existing outstrFileUpdated there, then rename the copy to that name.
                        if (fName == clsInfo.outstrFileDownload)
                        {
                           if (CopyFile(path + "\\" + fName , clsInfo.outresourceDownloadHandle))
                           {
                              if (deletefile(clsInfo.outresourceDownloadHandle + clsInfo.outstrFileUpdated))
                              {
                                 if (Rename(clsInfo.outresourceDownloadHandle + fName, clsInfo.outresourceDownloadHandle + clsInfo.outstrFileUpdated))
                                 {
                                    MessageCurrent = "RECEIVED";
                                    receiveFromEgas = true;
                                    Eventlog.WriteToEventlog("Receive File Update from Egas Success", "tcp", "", false);
                                 }
                                 else
                                 {
                                    Eventlog.WriteToEventlog("Receive File Update from Egas Fail", "tcp", "", false);
                                    MessageCurrent = "FAIL";
                                 }
                              }
                              else
                              {
                                 // If the old update file cannot be deleted, the fresh copy is
                                 // removed so the handle directory is left unchanged.
                                 deletefile(clsInfo.outresourceDownloadHandle + fName);
                                 Eventlog.WriteToEventlog("Receive File Update from Egas Fail", "tcp", "", false);
                                 MessageCurrent =  "FAIL";
                              }                             
                           }
                           else
                           {
                              Eventlog.WriteToEventlog("Receive File Update from Egas Fail", "tcp", "", false);
                              MessageCurrent = "FAIL";
                           }
                           
                        }
                        else
                        {
                           MessageCurrent = "RECEIVED";
                           Eventlog.WriteToEventlog("Receive File from Egas Success", "tcp", "", false);

                        }
                     }
                     receivedBytes.Clear();
                  }

                  // The 8-second limit is counted from the moment the connection was first
                  // handled, not from the last read, so it bounds the whole transfer.
                  if (DateTime.UtcNow.Subtract(dtRev).TotalMilliseconds > 8000)
                  {
                     received = true;
                     MessageCurrent = "FAIL";
                     Errorlog.WriteToErrorLog("Timeout", "miss data", "", "");
                     receivedBytes.Clear();
                  }


               }
               // Also applies while the socket reports it is not connected, which is the only way
               // the loop ends in that state.
               if (DateTime.UtcNow.Subtract(dtRev).TotalMilliseconds > 8000)
               {
                  received = true;
                  MessageCurrent = "FAIL";
                  receivedBytes.Clear();
                  Errorlog.WriteToErrorLog("Timeout", "miss data Disconnect", "", "");
               }
               
            }
            // A single reply is sent after the loop, then the connection is closed.
            Byte[] sendData = System.Text.Encoding.ASCII.GetBytes(MessageCurrent);
            deviceSock.Send(sendData);
            deviceSock.Close();

         }
         catch (Exception htd)
         {
            // Any failure, including a receive timeout, ends here; the socket is closed and no
            // reply is sent.
            Errorlog.WriteToErrorLog("HandleDeivce tcp", htd.Message, htd.StackTrace, htd.Source);

            deviceSock.Close();
         }
      }
      
      private static bool IsPlainFileName(string name)
      {
         return !string.IsNullOrEmpty(name)
            && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
            && name != "." && name != "..";
      }

      /// <summary>
      /// Returns true when the file is gone afterwards, including when it never existed, and false
      /// only when Delete throws.
      /// </summary>
      private  bool deletefile2(String pathfile)
      {
         bool myResult = true;
         try
         {
            if (File.Exists(pathfile)) {
               File.Delete(pathfile);
            }
         }
         catch (Exception FilesEx) {
            myResult = false;
            Errorlog.WriteToErrorLog("DeleteFile-Tcp2", FilesEx.Message, FilesEx.StackTrace, FilesEx.Source);
         }
         return myResult;
      }
      /// <summary>
      /// Adds a lock object for a name the first time it is requested and returns the same object
      /// for that name later.
      /// </summary>
      private object GetLock(string filename)
      {
         if (!_locks.ContainsKey(filename))
            _locks.Add(filename, new object());

         return _locks[filename];
      }

      /// <summary>
      /// Same behaviour as deletefile2, logged under a different tag.
      /// </summary>
      private bool deletefile(String pathfile)
      {
         bool myResult = true;
         try
         {
            if (File.Exists(pathfile))
            {
               File.Delete(pathfile);
            }
         }
         catch (Exception FilesEx)
         {
            myResult = false;
            Errorlog.WriteToErrorLog("DeleteFile-Tcp", FilesEx.Message, FilesEx.StackTrace, FilesEx.Source);
         }
         return myResult;
      }
      /// <summary>
      /// File.Move throws when newName already exists, which is why the update path deletes the
      /// target before renaming.
      /// </summary>
      private bool Rename(String oldName, String newName)
      {
         bool myResult = true;
         try
         {
            
            File.Move(oldName, newName);
         }
         catch (Exception fileEx)
         {
            myResult = false;
            Errorlog.WriteToErrorLog("Rename-Tcp", fileEx.Message, fileEx.StackTrace, fileEx.Source);
         }
         return (myResult);
      }

      /// <summary>
      /// path2 is joined to the file name without a separator, so it must end with one.
      /// Replace(path1, x) on a non-empty path1 gives x, so the destination is path2 plus the file
      /// name, and an existing file there is overwritten.
      /// </summary>
      private bool CopyFile(string path1, string path2)
      {
         bool myResult = true;
         try
         {
            if (File.Exists(path1) && Directory.Exists(path2))
            {
               File.Copy(path1, path1.Replace(path1, path2 + Path.GetFileName(path1)), true);
            }
            else
            {
               myResult = false;
            }
            
         }
         catch (Exception ec)
         {
            myResult = false;
            Errorlog.WriteToErrorLog("CopyFile-tcp", ec.Message, ec.StackTrace, ec.Source);
         }
         return myResult;
      }

      /// <summary>
      /// Recreates the directory tree of Source under Destination, then copies every file with
      /// overwrite, mapping paths by replacing the Source text. It returns true when Source does
      /// not exist, with nothing copied.
      /// </summary>
      private bool CopyAllFileinFolder(string Source, string Destination)
      {
         bool myResult = true;
         try
         {
            
            if (Directory.Exists(Source))
            {
               if (!Directory.Exists(Destination))
                  Directory.CreateDirectory(Destination);
               string[] dirs = Directory.GetDirectories(Source, "*", SearchOption.AllDirectories);
               for (int i = 0; i < dirs.Length; i++)
               {
                  string dir = dirs[i];
                  Directory.CreateDirectory(dir.Replace(Source, Destination));
               }
               string[] files = Directory.GetFiles(Source, "*.*", SearchOption.AllDirectories);
               for (int i = 0; i < files.Length; i++)
               {

                  string file = files[i];
                  File.Copy(file, file.Replace(Source, Destination), true);
               }
            }

         }
         catch (Exception es)
         {
            myResult = false;
            Errorlog.WriteToErrorLog("CopyAllFileinFolder-tcp", es.Message, es.StackTrace, es.Source);
         }
         return myResult;
      }
   }
}
