/*
 * Sends command names to a local named pipe server over an outbound-only pipe. One static stream
 * and writer are shared by all calls. Send writes when connected and otherwise reconnects first.
 * Connect discards any previous stream and waits up to five seconds for the server. FinishComm
 * closes both objects at shutdown.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;

namespace WinUtils
{
    class PipeClient
    {
        /// <summary>
        /// Members are sent by name as text, so renaming a member changes what the pipe server
        /// receives.
        /// </summary>
        public enum Cmd
        {
            Leave_Idle,
            Show_Idle,
            Service_Ready
        }

        private static NamedPipeClientStream _pipeClientStream;
        private static StreamWriter _streamWriter;

        /// <summary>
        /// This is async void, so callers cannot await it or see its errors. Every failure is only
        /// logged here.
        /// </summary>
        public static async void Send(Cmd cmd)
        {
            try
            {
                if (_pipeClientStream != null && _pipeClientStream.IsConnected && _streamWriter != null)
                {
                    // Writing the enum boxes it and writes its name, so Cmd.Show_Idle is sent as
                    // "Show_Idle". No separator or newline is added, and Flush pushes the text
                    // through immediately.
                    _streamWriter.Write(cmd);
                    _streamWriter.Flush();
                }
                else
                {
                    Log.Info("Pipe wasnt connected");
                    if (await Connect())
                    {
                        // After a successful reconnect, the recursive call takes the connected
                        // branch and writes through the new writer.
                        Send(cmd);
                    }
                    else
                    {
                        throw new Exception("Couldnt connect to named pipe");
                    }
                }
            }
            catch (Exception e)
            {
                Log.Info("Sent Error: " + e.Message);
            }
        }

        /// <summary>
        /// Returns true whether or not Connect succeeded. A failed connection is retried on the
        /// next Send.
        /// </summary>
        public static async Task<bool> Start()
        {
            await Connect();
            return true;
        }

        /// <summary>
        /// Returns true only when the connection completes within the timeout and the writer is
        /// created. Timeouts and other errors are logged and return false.
        /// </summary>
        private static async Task<bool> Connect()
        {
            try
            {
                // Antes de reconectar, garantir que o stream antigo seja limpo
                try
                {
                    // Closes the previous stream before creating a new one, so only one pipe
                    // connection is held. Errors from a stream that is already broken are ignored.
                    if (_pipeClientStream != null)
                    {
                        _pipeClientStream.Close();
                        _pipeClientStream.Dispose();
                        _pipeClientStream = null;
                    }
                }
                catch
                {
                    // Ignorar erros ao fechar
                }

                // Inicializando e conectando o cliente de pipe
                _pipeClientStream = new NamedPipeClientStream(".", "IxlaTiaPipe", PipeDirection.Out);
                var cts = new System.Threading.CancellationTokenSource();
                // After 5000 ms the token cancels ConnectAsync, which raises
                // OperationCanceledException and is handled as a timeout.
                cts.CancelAfter(5000);

                // Aguarda a conexão com o cliente
                await _pipeClientStream.ConnectAsync(cts.Token);

                // Inicializando o StreamWriter
                _streamWriter = new StreamWriter(_pipeClientStream);

                Log.Info("Connected to the named pipe successfully.");
                return true;
            }
            catch (OperationCanceledException)
            {
                Log.Info("Connection attempt timed out.");
                _pipeClientStream.Dispose();
                return false;
            }
            catch (Exception ex)
            {
                Log.Info("Error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Closes the stream before the writer, and any exception is logged. The fields are left
        /// set after closing.
        /// </summary>
        public static void FinishComm()
        {
            try
            {
                // Fechar a conexão do cliente.
                if (_pipeClientStream != null)
                {
                    _pipeClientStream.Close();
                }

                // Fechar a conexão de escrita.
                if (_streamWriter != null)
                {
                    _streamWriter.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Info(ex.Message);
            }
        }
    }
}
