/*
 * Serves one SMTP client on an already accepted socket. Process reads one line at a time and asks
 * EvaluateCommand for the reply. That method also sets flags telling whether the line is message
 * text and whether a message has just ended. Lines between DATA and the closing "." go to a new
 * .eml file named by a GUID in the SMTPSRV folder. When a message ends, ControllaRecipients adds
 * any envelope recipients missing from its To and CC headers as Bcc. After the dialog ends,
 * SendMessage loads each saved file, adds the certificate and, except in the PROFESSIONAL version,
 * a footer, sends it, and deletes the file.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PelvaVia.Classi
{
    using System.Net.Sockets;
    using System.Net;
    using System.IO;

    using Rebex.Net;
    using Rebex.Mail;
    using Rebex.Mime.Headers;

    using DataLayer;

    internal class SMTPProcessor
    {
        private Socket _socket = null;
        private Boolean _quitRequested = false;
        /// <summary>
        /// True between DATA and the closing "." line; it decides whether a line is a command or
        /// message text.
        /// </summary>
        private Boolean _isDataPartStarted = false;
        /// <summary>
        /// Names the current .eml file and is quoted in the 250 reply that ends a message.
        /// </summary>
        private Guid _messageID = Guid.NewGuid();
        /// <summary>
        /// Writer for the current message's file. Once it is closed, the next message gets a new
        /// file and a new writer.
        /// </summary>
        private StreamWriter _outputStream = null;
        private String _mailFolder;

        public SMTPProcessor(Socket socket)
        {
            _socket = socket;
        }

        public void Process()
        {
            // Define variables
            string clientMessage = string.Empty;
            string serverResponse = string.Empty;

            // Paths of fully received message files. They are sent only after the dialog with the
            // client is over.
            List<string> sendmsg = new List<string>();

            NetworkStream networkStream = new NetworkStream(_socket);
            StreamReader inputStream = new StreamReader(networkStream);

            StreamWriter outputStream = new StreamWriter(networkStream);

            // RCPT TO arguments of the current message; the list is cleared after each closing
            // ".".
            List<string> recipients = new List<string>();

            _mailFolder = Globale.PercorsoVELMERIX + "\\SMTPSRV\\";

            String flname = "";

            try
            {
                Boolean messageclosed = false;
                Boolean writedata = false;


                Double imsize = 0;


                // Enable auto-flush
                outputStream.AutoFlush = true;

                // Prepare initial response
                string initialResponse = "220 " +  Environment.MachineName + " Certified Security Email sl  Service ready at " + DateTime.Now.ToString();
                // Uses the 220 greeting code that SMTP clients wait for before sending commands.
                outputStream.WriteLine(initialResponse);

                // Start main dialog

                while (!_quitRequested)
                {
                    // Read client message
                    clientMessage = inputStream.ReadLine();

                    // The client has closed the link without QUIT: what it ended with "." is still
                    // sent, a message cut off inside DATA is not.
                    if (clientMessage == null)
                    {
                        if (_isDataPartStarted && _outputStream != null && _outputStream.BaseStream != null)
                        {
                            // The partial file stays in the mail folder, because only SendMessage
                            // deletes files, and only after sending them.
                            sendmsg.Remove(flname);
                        }
                        break;
                    }

                    // Evaluate client message
                    serverResponse = EvaluateCommand(clientMessage, ref messageclosed, ref writedata, ref recipients);
                    imsize += clientMessage.Length;

                
                   // Send response to client (if any)
                    if (serverResponse != "")
                    {
                        outputStream.WriteLine(serverResponse);
                    }

                    // Write data stream
                    if (writedata == true)
                    {
                        if (_outputStream != null)
                        {
                            // A closed StreamWriter reports a null BaseStream. That means the
                            // previous message's file was closed, so this data line starts a new
                            // file.
                            if (_outputStream.BaseStream == null)
                            {
                                _messageID = Guid.NewGuid();
                                flname = _mailFolder + _messageID.ToString() + ".eml";
                                _outputStream = File.CreateText(flname);
                                sendmsg.Add(flname);

                            }
                        }
                        else
                        {
                            // No writer exists yet, so this is the first message with content on
                            // this connection.
                            _messageID = Guid.NewGuid();
                            flname = _mailFolder + _messageID.ToString() + ".eml";
                            _outputStream = File.CreateText(flname);
                            sendmsg.Add(flname);

                        }

                        // The client doubles a dot that starts a line of the message (RFC 5321
                        // 4.5.2); the mail keeps one.
                        _outputStream.WriteLine(clientMessage.StartsWith(".") ? clientMessage.Substring(1) : clientMessage);
                    }

                    // Close data stream when message ends
                    if (messageclosed == true)
                    {
                        // A DATA with no lines before "." opens no file of its own; flname is emptied
                        // after each message, so such a message's recipients never go to the one before.
                        if (_outputStream != null)
                        {
                            // Closing flushes the file, so ControllaRecipients loads the complete
                            // message.
                            _outputStream.Close();
                        }
                        if (flname != "")
                        {
                            ControllaRecipients(recipients, flname);
                        }
                        flname = "";
                        // Clear recipients list.
                        recipients.Clear();
                    }
                }

                // Close stream and socket
                outputStream.Close();
                // Delivery happens only after the client has quit or hung up, when every message
                // already has its 250 reply. If an exception ends the dialog first, the saved
                // files are not sent here.
                SendMessage(sendmsg);

            }

            catch (Exception ex)
            {
                // Handling exceptions here
                foreach (string st in sendmsg)
                {
                    // Writes one log entry per saved file. The files stay in the mail folder.
                    VELMERIXErrori.AddErrore("Process: " + ex.Message + ", Mail: " + st + " saved.", 501);
                }
            }
            finally
            {
                // Release objects
                if (_outputStream != null)
                {
                    // Closes a message file still open when the link dropped in the middle of
                    // DATA.
                    _outputStream.Close();
                }

                inputStream.Close();
                networkStream.Close();

                // Close client socket
                _socket.Close();
            }
        }
        /// <summary>
        /// Each file is loaded as a MailMessage, given the certificate attachment and, outside the
        /// PROFESSIONAL version, the SMTP footer, then handed to Local_SendMail.
        /// </summary>
        private void SendMessage(List<string> sendmsg)
        {
            if (sendmsg.Count > 0)
            {
                MailMessage message;
                foreach (string sm in sendmsg)
                {
                    // Each mail on its own: one that fails stays saved and the others still go.
                    try
                    {
                        message = new MailMessage();
                        message.Load(sm);
                        if (message.From.Count == 0)
                        {
                            message.From.Clear();
                        }
                        Funzioni.AllegaCertificato(ref message);

                        if (Globale.CurrentVersion != Funzioni.ProgramVersion.PROFESSIONAL)
                        {

                            Funzioni.InserisciFooterSMTP(ref message);

                        }

                        Funzioni.Local_SendMail(message, Funzioni.TypeEmail.CSMNORMAL);

                        // Runs only when sending did not throw, so a mail that failed stays on
                        // disk.
                        File.Delete(sm);
                    }
                    catch (Exception ex)
                    {
                        // Handling exceptions here
                        VELMERIXErrori.AddErrore("Process: " + ex.Message + ", Mail: " + sm + " saved.", 501);
                    }
                }
            }
        }
        private void ControllaRecipients(List<string> recipients, string flname)
        {
            Boolean modifica = false;


            MailMessage mm = new MailMessage();
            mm.Load(flname);

            List<string> ris;
            foreach (string rcpt in recipients)
            {
                if ((!EsisteRcpt(mm.To, rcpt)) && (!EsisteRcpt(mm.CC, rcpt)))
                {
                    ris = new List<string>();
                    DivideRecipients(rcpt, ref ris);
                    foreach (string ss in ris)
                    {
                        mm.Bcc.Add(ss);
                    }
                    modifica = true;
                }
            }
            if (modifica)
            {
                mm.Save(flname);
            }
        }

        private void DivideRecipients(string rcpt, ref List<string> rcpts)
        {
            // Splits a RCPT TO argument on commas and semicolons. For "a@x,b@y", the comma is at
            // i=3, so "a@x" is added and k and i become 4; no separator follows, so the rest,
            // "b@y", is added. Text with no separator is added whole.
            if ((rcpt.IndexOf(",") != -1) || (rcpt.IndexOf(";") != -1))
            {
                int i = 0;
                int k = 0;
                string scprov = "";

                while ((rcpt.IndexOf(",", i) != -1) || (rcpt.IndexOf(";", i) != -1))
                {
                    if (rcpt.IndexOf(",", i) != -1)
                    {
                        i = rcpt.IndexOf(",", i);

                    }
                    if (rcpt.IndexOf(";", i) != -1)
                    {
                        i = rcpt.IndexOf(";", i);

                    }
                    scprov = rcpt.Substring(k, i - k);
                    rcpts.Add(scprov);
                    k = i + 1;
                    i++;
                }
                scprov = rcpt.Substring(k);
                rcpts.Add(scprov);
            }
            else
            {
                rcpts.Add(rcpt);
            }
        }

        private bool EsisteRcpt(MailAddressCollection mailAddressCollection, string rcpt)
        {
            string cprov;
            foreach (MailAddress m in mailAddressCollection)
            {
                cprov = m.Address;
                rcpt = rcpt.Replace(">", "");
                rcpt = rcpt.Replace("<", "");
                cprov = cprov.Replace(">", "");
                cprov = cprov.Replace("<", "");

                // rcpt is the text after "RCPT TO:", often with a space before the address.
                if (string.Equals(rcpt.Trim(), cprov, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private string EvaluateCommand(string clientMessage, ref Boolean messageclosed, ref Boolean writedata, ref List<string> recipients)
        {
            // Define variable / default output message
            string outputMessage = string.Empty;

            // Both flags are reset on every call, so each one applies only to the line just
            // evaluated.
            messageclosed = false;
            writedata = false;
 
            // Determine if we are now using the DATA part; inside it "data" is a line of the message.
            if (!_isDataPartStarted && clientMessage.ToUpper() == "DATA")
            {
                // Commands are matched in upper case, so "data" or "Data" also starts a message.
                _isDataPartStarted = true;
                outputMessage = "354 Please start mail input; end with <CRLF>.<CRLF>";
            }

            else if (_isDataPartStarted && (clientMessage == "."))
            {
                messageclosed = true;
                _isDataPartStarted = false;
                // _messageID belongs to the file opened for this message. When DATA had no lines,
                // it still holds the GUID from before.
                outputMessage = "250 Mail queued for delivery. MessageId: " + _messageID.ToString();
            }
            else
            {

                // Evaluate client message
                if (_isDataPartStarted)
                {
                    // Message lines get an empty reply, so Process sends nothing back and only
                    // writes the line to the file.
                    writedata = true;
                }
                else if (clientMessage.ToUpper().StartsWith("HELO ") || clientMessage.ToUpper() == "HELO")
                {
                    // Replies with the first address that DNS returns for the machine's own name.
                    outputMessage = "250 " + Environment.MachineName + " Hello [" + Dns.GetHostEntry(Environment.MachineName).AddressList[0].ToString() + "]";
                }
                else if (clientMessage.ToUpper() == "QUIT")
                {
                    outputMessage = "221 Closing connection. Good bye!";
                    _quitRequested = true;
                }
                else if (clientMessage.ToUpper().StartsWith("MAIL FROM:"))
                {
                    string code;
                    // Echoes everything after the first colon, brackets and spaces included. The
                    // sender is not stored; the mail's From comes from the message headers.
                    code = clientMessage.Substring(clientMessage.IndexOf(":") + 1);
                    outputMessage = "250 2.1.0 " + code + "....Sender OK";
                }
                else if (clientMessage.ToUpper().StartsWith("RCPT TO:"))
                {

                    string cod;
                    cod = clientMessage.Substring(clientMessage.IndexOf(":") + 1);
                    outputMessage = "250 2.1.5 " + cod;
                    recipients.Add(cod);
                }
                else
                {
                    // Any command not matched above, such as EHLO or RSET, gets this reply and
                    // changes no state.
                    outputMessage = "502 Command not implemented";
                }
            }

            return outputMessage;
        }

    }
}
