/*
 * Drives a FusionBoot device through an IFusionBootAdapter to erase, read and write memory page by
 * page. Open must run first: it creates the BackgroundWorker, enables the device, and checks the
 * protocol version and model code. Each *Async method attaches its page loop to DoWork and starts
 * the worker. Per page, the loop sends the memory command, the page index and, for writes, the
 * page data, then reports progress. When a run ends, worker_RunWorkerCompleted detaches the
 * handlers and raises AsyncCompleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.IO;

using Meldatec.McuFusion.Common;

namespace Meldatec.McuFusion.FusionBoot
{
	[Serializable]
	internal class FusionBootProgrammer
		: IProgrammer
	{
		public FusionBootProgrammer(FusionBootMcuInfo mcu, FusionBootProgrammerInfo info, IFusionBootAdapter adapter)
		{
			Info = info;

			this.mcu = mcu;
			this.adapter = adapter;
		}

		/// <summary>
		/// Created in Open, so CancelAsync and the *Async methods need Open first; it is not
		/// serialized with the rest of the object.
		/// </summary>
		[NonSerialized]
		private BackgroundWorker worker;

		#region IProgrammer Members

		public ProgrammerInfo Info
		{
			get;
			private set;
		}

		public void Open()
		{
			lock (syncRoot)
			{
				worker = new BackgroundWorker();
				worker.WorkerReportsProgress = true;
				worker.WorkerSupportsCancellation = true;
				// Progress raised by the worker is re-raised as this object's ProgressChanged,
				// with this object as sender.
				worker.ProgressChanged += (s, e) => OnProgressChanged(e);

				adapter.Open();
				adapter.WriteByte((byte)Command.Enable);
				Result result = (Result)adapter.ReadByte();
				if (result != Result.OK)
				{
					// Retring
					adapter.DiscardInputBuffer();
					// One retry only, after dropping stale input bytes; a second non-OK reply
					// aborts Open.
					adapter.WriteByte((byte)Command.Enable);
					result = (Result)adapter.ReadByte();
					if (result != Result.OK)
						throw new Exception("Cannot open FusionBoot device.");
				}

				CheckFusionBootVersion();
				CheckDevice();
			}
		}

		/// <summary>
		/// Reply layout is a status byte, a length byte, that many payload bytes, then an XOR
		/// control sum over the payload seeded with 0. Only protocol major version 1 is accepted;
		/// e.g. payload {0x02,0x01,...} is version 1.2.
		/// </summary>
		private void CheckFusionBootVersion()
		{
			adapter.WriteByte((byte)Command.GetFusionInfo);
			Result result = (Result)adapter.ReadByte();
			if (result != Result.OK)
				throw new InvalidOperationException();

			byte length = adapter.ReadByte();
			byte[] data = new byte[length];

			if (!adapter.ReadWithControlSum(data))
				throw new InvalidOperationException("Control sum error.");


			var fusionInfo = FusionBootInfo.Create(data);
			if (fusionInfo.ProtocolVersion.Major != 1)
				throw new NotSupportedException(
					string.Format(
						"The programmer supports only 1.x version of the Fusion Boot protocol " + 
							"while the slave device uses version {0}.",
						fusionInfo.ProtocolVersion.ToString(2)
					)
				);
		}

		private void CheckDevice()
		{
			adapter.WriteByte((byte)Command.GetDeviceInfo);
			Result result = (Result)adapter.ReadByte();
			if (result != Result.OK)
				throw new InvalidOperationException();

			byte length = adapter.ReadByte();
			byte[] data = new byte[length];

			if (!adapter.ReadWithControlSum(data))
				throw new InvalidOperationException("Control sum error.");


			// The payload length must match ModelCode as well, since SequenceEqual compares both
			// count and bytes.
			if (!data.SequenceEqual(mcu.ModelCode))
				throw new InvalidOperationException("Invalid device.");
		}

		public void Close()
		{
			lock (syncRoot)
			{
				if (worker != null)
				{
					// Refuses to close mid-operation; callers must cancel and wait for
					// AsyncCompleted first.
					if (worker.IsBusy)
						throw new InvalidOperationException(
							"Cannot close the programmer while performing operation."
						);

					worker.Dispose();
				}

				adapter.Close();
			}
		}

		public void CancelAsync()
		{
			worker.CancelAsync();
		}

		public void EraseMemoryAsync(MemoryClassInfo memory)
		{
			// Handlers are attached per call and removed in worker_RunWorkerCompleted, so each run
			// executes only the loop chosen here.
			worker.DoWork += DoEraseMemory;
			worker.RunWorkerCompleted += worker_RunWorkerCompleted;

			worker.RunWorkerAsync(new AsyncArgument(memory));
		}

		public void ReadMemoryAsync(Stream output, MemoryClassInfo memory)
		{
			worker.DoWork += DoReadMemory;
			worker.RunWorkerCompleted += worker_RunWorkerCompleted;

			worker.RunWorkerAsync(new AsyncArgument(output, memory));
		}

		public void WriteMemoryAsync(Stream input, MemoryClassInfo memory)
		{
			worker.DoWork += DoWriteMemory;
			worker.RunWorkerCompleted += worker_RunWorkerCompleted;

			worker.RunWorkerAsync(new AsyncArgument(input, memory));
		}

		public event AsyncCompletedEventHandler AsyncCompleted;
		public event ProgressChangedEventHandler ProgressChanged;

		#endregion
		#region IDisposable Members

		public void Dispose()
		{
			Close();
			adapter.Dispose();
		}

		#endregion


		private void DoEraseMemory(object sender, DoWorkEventArgs e)
		{
			AsyncArgument arg = (AsyncArgument)e.Argument;

			for (ushort ind = 0; ind < arg.Memory.PageCount; ind++)
			{
				// Cancellation is checked once per page, so a page already in progress always
				// finishes.
				if (worker.CancellationPending)
				{
					e.Cancel = true;
					return;
				}


				byte memoryCommand = GetMemoryCommand(Command.EraseMemory, arg.Memory);

				// Two-step exchange per page: the command byte must be acknowledged with OK before
				// the page index is sent.
				adapter.WriteByte(memoryCommand);
				Result result = (Result)adapter.ReadByte();
				if (result != Result.OK)
					throw new InvalidOperationException();


				// The page index goes low byte first; e.g. page 300 (0x012C) is sent as
				// {0x2C,0x01}.
				byte[] data = new byte[2] { (byte)ind, (byte)(ind >> 8) };
				// The sum is seeded with the command byte, so it covers the command and the index
				// together.
				adapter.WriteWithControlSum(data, memoryCommand);
				result = (Result)adapter.ReadByte();
				switch (result)
				{
					// NonWritable counts as success, so read-only pages are passed over rather
					// than ending the erase.
					case Result.NonWritable:
					case Result.OK:
						// operation is OK
						// nothing to do
						break;

					case Result.NotSupported:
						throw new NotSupportedException("The operation is not supported.");

					default:
						throw new InvalidOperationException();
				}


				// Percentage of pages done before this one; with 4 pages it reports 0, 25, 50 and
				// 75.
				worker.ReportProgress((ind * 100) / arg.Memory.PageCount);
			}
		}

		private void DoReadMemory(object sender, DoWorkEventArgs e)
		{
			AsyncArgument arg = (AsyncArgument)e.Argument;

			for (ushort ind = 0; ind < arg.Memory.PageCount; ind++)
			{
				if (worker.CancellationPending)
				{
					e.Cancel = true;
					return;
				}


				byte memoryCommand = GetMemoryCommand(Command.ReadMemory, arg.Memory);

				adapter.WriteByte(memoryCommand);
				Result result = (Result)adapter.ReadByte();
				if (result != Result.OK)
					throw new InvalidOperationException();


				byte[] data = new byte[2] { (byte)ind, (byte)(ind >> 8) };
				adapter.WriteWithControlSum(data, memoryCommand);
				result = (Result)adapter.ReadByte();
				if (result != Result.OK)
					throw new InvalidOperationException();

				// PageSize bytes follow the OK status, then their control sum, seeded with 0
				// rather than with the command byte.
				byte[] readBuffer = new byte[arg.Memory.PageSize];
				if (!adapter.ReadWithControlSum(readBuffer))
					throw new InvalidOperationException("Control sum error.");
				arg.Stream.Write(readBuffer, 0, readBuffer.Length);

				worker.ReportProgress((ind * 100) / arg.Memory.PageCount);
			}
		}

		private void DoWriteMemory(object sender, DoWorkEventArgs e)
		{
			AsyncArgument arg = (AsyncArgument)e.Argument;

			for (ushort ind = 0; ind < arg.Memory.PageCount; ind++)
			{
				if (worker.CancellationPending)
				{
					e.Cancel = true;
					return;
				}


				byte memoryCommand = GetMemoryCommand(Command.WriteMemory, arg.Memory);

				adapter.WriteByte(memoryCommand);
				Result result = (Result)adapter.ReadByte();
				if (result != Result.OK)
					throw new InvalidOperationException();


				// The packet is the index low byte, the high byte, then PageSize data bytes, and
				// the control sum over all of them is seeded with the command byte.
				List<byte> writeBuffer = new List<byte> { (byte)ind, (byte)(ind >> 8) };
				byte[] dataBuffer = new byte[arg.Memory.PageSize];

				// Reads until the page is full or the stream ends; the remainder of a short last page
				// is filled with EmptyValue.
				int readCount = arg.Stream.ReadAtLeast(dataBuffer, dataBuffer.Length, false);
				if (readCount < dataBuffer.Length)
					for (int i = readCount; i < dataBuffer.Length; i++)
						dataBuffer[i] = arg.Memory.EmptyValue;

				writeBuffer.AddRange(dataBuffer);
				adapter.WriteWithControlSum(writeBuffer, memoryCommand);
				result = (Result)adapter.ReadByte();
				switch (result)
				{
					case Result.NonWritable:
					case Result.OK:
						// nothing to do
						break;

					case Result.NotSupported:
						throw new NotSupportedException("The operation is not supported.");

					// WriteError ends the run with a plain Exception, unlike the other failures.
					case Result.WriteError:
						throw new Exception("Written with errors.");

					default:
						throw new InvalidOperationException();
				}


				worker.ReportProgress((ind * 100) / arg.Memory.PageCount);
			}
		}

		/// <summary>
		/// Runs whenever a loop ends, including through an exception or cancellation; removing all
		/// three DoWork handlers is harmless for those not attached.
		/// </summary>
		private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			worker.DoWork -= DoEraseMemory;
			worker.DoWork -= DoReadMemory;
			worker.DoWork -= DoWriteMemory;
			worker.RunWorkerCompleted -= worker_RunWorkerCompleted;

			OnAsyncCompleted(e);
		}


		/// <summary>
		/// Carries the target stream and memory class into the DoWork handler through
		/// RunWorkerAsync.
		/// </summary>
		private class AsyncArgument
		{
			public AsyncArgument(MemoryClassInfo memory)
				: this(null, memory)
			{ }

			public AsyncArgument(Stream stream, MemoryClassInfo memory)
			{
				this.Stream = stream;
				this.Memory = memory;
			}

			public Stream Stream
			{
				get;
				set;
			}

			public MemoryClassInfo Memory
			{
				get;
				set;
			}
		}

		/// <summary>
		/// Encodes which of the mcu's memory classes is meant in the command's low four bits; e.g.
		/// ReadMemory 0x30 for the second memory gives 0x33. A memory not found (index -1) or past
		/// the fourth throws.
		/// </summary>
		private byte GetMemoryCommand(Command command, MemoryClassInfo memory)
		{
			int ind = mcu.Memory.IndexOf(memory);

			byte code = (byte)command;
			switch (ind)
			{
				case 0: // memory 0 uses 00b
					return code;

				case 1: // memory 1 uses 11b
					return (byte)(code | 0x03);

				case 2: // memory 2 uses 1100b
					return (byte)(code | 0x0C);

				case 3: // memory 3 uses 1111b
					return (byte)(code | 0x0F);

				default:
					throw new InvalidOperationException();
			}
		}

		private void OnAsyncCompleted(AsyncCompletedEventArgs e)
		{
			AsyncCompletedEventHandler eh = AsyncCompleted;
			if (eh != null)
				eh(this, e);
		}

		private void OnProgressChanged(ProgressChangedEventArgs e)
		{
			ProgressChangedEventHandler eh = ProgressChanged;
			if (eh != null)
				eh(this, e);
		}


		/// <summary>
		/// Serializes Open and Close only; the async operations do not take this lock.
		/// </summary>
		private readonly object syncRoot = new object();

		private readonly FusionBootMcuInfo mcu;
		private readonly IFusionBootAdapter adapter;
	}
}
