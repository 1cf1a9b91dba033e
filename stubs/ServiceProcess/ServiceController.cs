// Stands in for Windows' service control manager, which these machines lack, with only what Patch's
// Form1 calls. A service is installed when the HKLM key SYSTEM\CurrentControlSet\Services\<name>
// exists, and its state is that key's string value Status, the name of a ServiceControllerStatus member.
using System.Threading;
using Microsoft.Win32;

namespace System.ServiceProcess
{
	public enum ServiceControllerStatus
	{
		Stopped = 1,
		StopPending = 3,
		Running = 4
	}

	public class ServiceController : IDisposable
	{
		private readonly string name;

		public ServiceController(string name)
		{
			this.name = name;
		}

		public ServiceControllerStatus Status
		{
			get
			{
				using (RegistryKey key = OpenKey(false))
				{
					return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), (string)key.GetValue("Status"));
				}
			}
		}

		public void Stop()
		{
			SetStatus(ServiceControllerStatus.Stopped);
		}

		public void Start()
		{
			SetStatus(ServiceControllerStatus.Running);
		}

		public void WaitForStatus(ServiceControllerStatus desiredStatus)
		{
			while (Status != desiredStatus)
			{
				Thread.Sleep(100);
			}
		}

		public void Dispose()
		{
		}

		private void SetStatus(ServiceControllerStatus status)
		{
			using (RegistryKey key = OpenKey(true))
			{
				key.SetValue("Status", status.ToString());
			}
		}

		private RegistryKey OpenKey(bool writable)
		{
			RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + name, writable);
			if (key == null)
			{
				throw new InvalidOperationException("Service " + name + " was not found on computer '.'.");
			}
			return key;
		}
	}
}
