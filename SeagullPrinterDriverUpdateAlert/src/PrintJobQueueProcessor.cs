/*
 * Receives print job records from other processes over a named pipe and passes each one, once, to
 * the local data operations. ListenForPipeConnections accepts connections in a loop and starts
 * HandleClientConnection for each one. That handler reads the whole stream as JSON, deserializes
 * and validates it, and writes it to an unbounded channel. ProcessPrintJobs drains the channel on
 * its own task and skips any Id already in the dictionary. The channel is the only hand-off
 * between the two loops, and both run until the host's stopping token is cancelled.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Seagull.PrinterDriver.CustomLogger;
using Seagull.PrinterDriver.Operations.Interfaces;
using Seagull.PrinterDriver.Types;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Seagull.PrinterDriver.UpdateAlert;

public class PrintJobQueueProcessor : BackgroundService
{
    private readonly ILocalDataOperations _localDataOperations;
    private readonly ILogger _logger;
    /// <summary>
    /// Because the channel is unbounded, writers never wait for capacity, and jobs queue in memory
    /// if processing falls behind.
    /// </summary>
    private readonly Channel<PrintJobData> _channel;
    /// <summary>
    /// Holds the Id of every job passed to processing; nothing here removes entries, so a repeated
    /// Id is skipped for the life of the service.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, PrintJobData> _printJobDictionary;

    public PrintJobQueueProcessor(ILocalDataOperations localDataOperations, IConfiguration configuration)
    {
        _localDataOperations = localDataOperations;
        _localDataOperations.GetLogsFolderPath();
        _logger = new Logger(configuration, nameof(PrintJobQueueProcessor));
        _logger.Debug("Starting service PrintJobQueueProcessor");
        _channel = Channel.CreateUnbounded<PrintJobData>();
        _logger.Debug("Creating channel");
        _printJobDictionary = new ConcurrentDictionary<Guid, PrintJobData>();
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Each loop runs on the thread pool so that one cannot stall the other; WhenAll returns
        // only after both loops have ended.
        var pipeListenerTask = Task.Run(() => ListenForPipeConnections(stoppingToken), stoppingToken); // Thread purely for pipe communications with printdriver
        var processTask = Task.Run(() => ProcessPrintJobs(stoppingToken), stoppingToken); // Thread purely for sending print jobs to the cloud
        await Task.WhenAll(pipeListenerTask, processTask);
    }

    private async Task ListenForPipeConnections(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                // A new server instance is made for each connection, and MaxAllowedServerInstances
                // lets it exist alongside instances still being read by earlier handlers.
                var pipeServer = CreateNamedPipeServerStream();
                _logger.Debug("Named pipe server waiting for connection...");
                await pipeServer.WaitForConnectionAsync(stoppingToken);
                _logger.Debug("Client connected.");
                // This call is not awaited, so the loop goes straight back to waiting for the next
                // client while this connection is read concurrently; the handler catches and logs
                // its own errors.
                HandleClientConnection(pipeServer, stoppingToken);
            }
            catch (OperationCanceledException ex)
            {
                // Raised by WaitForConnectionAsync when the stopping token fires; this break is
                // the only exit from the loop apart from the while condition.
                _logger.Error($"Cancellation requested, stopping pipe server: {ex.Message}");
                break;
            }
            catch (IOException ex)
            {
                // IO errors and other errors are only logged, and the loop retries with a new pipe
                // instance.
                _logger.Error($"Pipe IO error: {ex.Message}");
            }
            catch (Exception ex)
            {
                _logger.Error($"Unexpected error: {ex.Message}");
            }
        }
    }

    private async Task HandleClientConnection(NamedPipeServerStream server, CancellationToken stoppingToken)
    {
        try
        {
            // When telemetry is off, the incoming data is never read and the pipe is simply closed
            // in finally.
            bool telemetryIsActive = await _localDataOperations.TelemetryIsActiveAsync();
            if (telemetryIsActive)
            {
                using var reader = new StreamReader(server);
                // ReadToEndAsync completes only when the client closes its end, so each connection
                // carries one JSON document.
                string incomingString = await reader.ReadToEndAsync();
                var printJobData = Deserialize(incomingString);
                // If parsing fails, Deserialize returns an otherwise empty instance with
                // InvalidData set; IsValid decides whether it is dropped here.
                if (!printJobData.IsValid())
                {
                    _logger.Error($"Invalid incoming PrintJob: {incomingString}");
                    return;
                }
                await _channel.Writer.WriteAsync(printJobData, stoppingToken);
                _logger.Debug($"Print job Queued: {printJobData.Id} - {printJobData.Executable.OriginalFileName}");
            }
        }
        catch (Exception ex)
        {
            _logger.Error($"Error handling client connection: {ex.Message}");
        }
        finally
        {
            // Disposing the stream closes the pipe for the client, including on the path where
            // telemetry is off and no reader was made.
            server.Dispose();
        }
    }

    private PrintJobData Deserialize(string incomingString)
    {
        // This instance is the fallback: if deserialization throws, the assignment below never
        // runs, and this object is returned with the raw text in InvalidData.
        PrintJobData printJobData = new PrintJobData();
        try
        {
            var options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                Converters = { new StringToIntConverter() },
                TypeInfoResolver = JsonContext.Default
            };
            printJobData = JsonSerializer.Deserialize<PrintJobData>(incomingString, options);
        }
        catch (JsonException ex)
        {
            // All four catch blocks do the same thing, so any exception from deserialization ends
            // up as a returned instance carrying the raw text.
            printJobData.InvalidData = incomingString;
            _logger.Error(ex.Message);
            _logger.Error($"Cannot deserialize incoming data: {incomingString}");
        }
        catch (ArgumentException ex)
        {
            printJobData.InvalidData = incomingString;
            _logger.Error(ex.Message);
            _logger.Error($"Cannot deserialize incoming data: {incomingString}");
        }
        catch (NotSupportedException ex)
        {
            printJobData.InvalidData = incomingString;
            _logger.Error(ex.Message);
            _logger.Error($"Cannot deserialize incoming data: {incomingString}");
        }
        catch (Exception ex)
        {
            printJobData.InvalidData = incomingString;
            _logger.Error(ex.Message);
            _logger.Error($"Cannot deserialize incoming data: {incomingString}");
        }
        return printJobData;
    }

    private NamedPipeServerStream CreateNamedPipeServerStream()
    {
        _logger.Debug("Creating PrintJobsNamedPipe");

        // Create security settings
        var pipeSecurity = new PipeSecurity();

        // Everyone group (SID: S-1-1-0)
        var everyoneSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

        // Builtin Administrators group (SID: S-1-5-32-544)
        var administratorsSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);

        // Allow Everyone: ReadWrite (131483 = Read + Write)
        pipeSecurity.AddAccessRule(new PipeAccessRule(everyoneSid,
            PipeAccessRights.ReadWrite, AccessControlType.Allow));

        // Allow Administrators: FullControl (2032031)
        pipeSecurity.AddAccessRule(new PipeAccessRule(administratorsSid,
            PipeAccessRights.FullControl, AccessControlType.Allow));


        // Every call uses the same pipe name, so all instances serve one pipe that clients open by
        // that name; Asynchronous lets WaitForConnectionAsync wait without blocking a thread.
        return NamedPipeServerStreamAcl.Create(
            pipeName: "7AB98EA0-9289-454C-B6A3-C71992829F84",
            direction: PipeDirection.InOut,
            maxNumberOfServerInstances: NamedPipeServerStream.MaxAllowedServerInstances,
            transmissionMode: PipeTransmissionMode.Byte,
            options: PipeOptions.Asynchronous,
            inBufferSize: 0,
            outBufferSize: 0,
            pipeSecurity: pipeSecurity);

    }

    private async Task ProcessPrintJobs(CancellationToken stoppingToken)
    {
        await foreach (var printJob in _channel.Reader.ReadAllAsync(stoppingToken))
        {
            try
            {
                // Only this loop writes to the dictionary, so the check and the insert below
                // cannot race with each other.
                if (_printJobDictionary.ContainsKey(printJob.Id))
                {
                    _logger.Debug($"Duplicate key detected: {printJob.Id}");
                    continue;
                }
                // The Id is recorded before processing, so a job whose processing throws still
                // counts as seen, and a resend with the same Id is skipped.
                _printJobDictionary[printJob.Id] = printJob;
                await _localDataOperations.ProcessPrintJobAsync(printJob);
            }
            catch (Exception ex)
            {
                // A failure on one job is logged and the loop moves on; cancellation of
                // ReadAllAsync happens outside this try and ends the task.
                _logger.Debug($"ProcessPrintJobs: {ex.Message}");
            }
        }
    }
}
