/*
 * Checks whether a Windows service exists and drives it to the stopped or running state through
 * ServiceController, logging failures to the injected ILog. IsServiceStop and StartService both
 * call IsServiceInstalled first and treat a missing service differently: stopping reports success,
 * starting reports failure. Stopping waits up to 30 seconds and then kills any process named like
 * the service; starting waits up to 60 seconds.
 */
using AlsaNex.Shared.Services.Interfaces;
using AlsaNex.Shared.Services.Log;
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;

namespace Fennotra.WebserverSetup.Shared.Services
{
	public class WindowServiceHelper : IWindowServiceHelper
	{
		private readonly ILog _log;
		private readonly IHostCmdExecuter _cmdExecutor;
		public WindowServiceHelper(ILog log, IHostCmdExecuter cmdExecutor)
		{
			_log = log;
			_cmdExecutor = cmdExecutor;
		}
		public bool IsServiceInstalled(string serviceName)
		{
			// Matches ServiceName with ordinal, case-sensitive equality, so a display name or a
			// different casing is not found.
			return ServiceController.GetServices().Where(s =>
			{
				return s.ServiceName == serviceName;
			}).Any();
		}

		public bool IsServiceStop(string serviceName)
		{
			bool result = true;
			if (IsServiceInstalled(serviceName))
			{
				using ServiceController serviceController = new ServiceController(serviceName);

				try
				{
					TimeSpan timeout = TimeSpan.FromMilliseconds(30000);

					if (serviceController.Status == ServiceControllerStatus.Stopped)
					{
						return true;
					}
					serviceController.Stop();
					serviceController.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
				}
				catch (Exception ex)
				{
					_log.Write($"Uninstall WinService Stop Service:{ex.Message}");
					result = false;
				}
				finally
				{

					// Runs after the early return and after a failed or timed-out stop alike; only
					// a service still not stopped reaches the process kill, whose success sets the
					// result back to true.
					if (serviceController.Status != ServiceControllerStatus.Stopped)
					{
						try
						{
							var filteredProcs = Process.GetProcessesByName(serviceName, Environment.MachineName);
							if (filteredProcs.Any())
							{
								foreach (var process in filteredProcs)
								{
									_log.Write($"Could not stop {serviceName} service. Killing {serviceName} process");
									process.Kill();
									result = true;
								}
							}
						}
						catch (System.Exception ex)
						{
							_log.Write($"Error to Kill process{serviceName}: {ex.Message}");
						}
					}
				}
			}
			return result;
		}

		public bool StartService(string serviceName)
		{
			bool result = false;
			if (IsServiceInstalled(serviceName))
			{
				using ServiceController serviceController = new ServiceController(serviceName);
				if (serviceController != null)
				{

					// StartPending counts as success, so a true result does not mean the service
					// has finished starting.
					if (serviceController.Status == ServiceControllerStatus.Running || serviceController.Status == ServiceControllerStatus.StartPending)
					{
						return true;
					}

					try
					{
						TimeSpan timeout = TimeSpan.FromMilliseconds(60000);
						serviceController.Start();
						serviceController.WaitForStatus(ServiceControllerStatus.Running, timeout);
						result = true;
					}
					catch (Exception ex)
					{
						_log.Write($"{serviceController.DisplayName} service could not start. Error: {ex.Message}");
					}
				}

			}
			return result;
		}
	}
}
