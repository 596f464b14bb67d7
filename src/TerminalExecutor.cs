using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using WindowsService1;

static class TerminalExecutor
{
    private static readonly int UNISTALL_TIMEOUT = 30000;

    public static async Task<bool> ExecuteCommandAsync(string command)
    {
        try
        {
            // Configuração do processo para o terminal CMD
            ProcessStartInfo processInfo = new ProcessStartInfo
            {
                FileName = "cmd.exe",
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                Arguments = "/c " + command // Argumento do comando para executar
            };

            // Criação do processo
            using (Process process = new Process { StartInfo = processInfo })
            {
                process.Start();

                Task<string> outputTask = process.StandardOutput.ReadToEndAsync();
                Task<string> errorTask = process.StandardError.ReadToEndAsync();

                // Criar um token de cancelamento com um tempo limite
                var cancellationTokenSource = new CancellationTokenSource();
                var delayTask = Task.Delay(UNISTALL_TIMEOUT, cancellationTokenSource.Token);

                // Esperar pela conclusão das tarefas ou pelo timeout
                if (await Task.WhenAny(Task.WhenAll(outputTask, errorTask), delayTask) == delayTask)
                {
                    process.Kill();
                    throw new TimeoutException();
                }

                // Cancelar o token de cancelamento para parar a tarefa de delay
                cancellationTokenSource.Cancel();

                // Capturar erro
                string error = errorTask.Result;

                // Aguardar término do processo
                process.WaitForExit();

                // Verificar se houve algum erro na execução
                if (process.ExitCode != 0)
                {
                    throw new Exception(error);
                }

                return true;
            }
        }
        catch (Exception ex)
        {
            // Tratar exceção
            Log.Info("Error executing command: " + ex.Message);
            return false;
        }
    }
}
