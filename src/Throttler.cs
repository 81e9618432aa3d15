/*
 * Limits how often an action runs: while one call is running or waiting, further calls return at
 * once and are dropped, not queued. All four methods share the same fields, so they throttle one
 * another. lastTick starts at construction time, so a call made within the interval after creation
 * also waits.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Melratra
{
	class Throttler
	{
		private int milliseconds;
		private DateTime lastTick;
		private bool isOneRunning;

		public Throttler(int _milliseconds)
		{
			this.milliseconds = _milliseconds;
			this.lastTick = DateTime.Now;
		}

		public async void ThrottleRunOnUI(Action task)
		{
			if (this.isOneRunning)
				return;

			this.isOneRunning = true;
			var appDispatcher = Application.Current;
			// Runs the task synchronously when already on the UI thread; otherwise it blocks on
			// Dispatcher.Invoke.
			if (appDispatcher.CheckAccess())
				task();
			else
				appDispatcher.Dispatcher.Invoke(task);

			// Unlike the other methods, this one runs the task first and waits afterwards, holding
			// the gate. The wait is the full interval, not the remainder; for example, it waits
			// 500 ms even if 400 ms have already passed.
			if ((DateTime.Now - this.lastTick).TotalMilliseconds < this.milliseconds)
				await Task.Delay(this.milliseconds);

			this.lastTick = DateTime.Now;
			this.isOneRunning = false;
		}

		public async void ThrottleAsyncRunOnUI(System.Func<Task> task)
		{
			if (this.isOneRunning)
				return;

			this.isOneRunning = true;
			// Waits before running. With a 500 ms interval and 100 ms since the last run, the wait
			// is the full 500 ms.
			var lastDeltaMs = (DateTime.Now - this.lastTick).TotalMilliseconds;
			if (lastDeltaMs < this.milliseconds)
				await Task.Delay(this.milliseconds);


			var appDispatcher = Application.Current;


			if (appDispatcher.CheckAccess())
				await task();
			else
				await appDispatcher.Dispatcher.InvokeAsync(task).Task.Unwrap();

			this.lastTick = DateTime.Now;
			this.isOneRunning = false;
		}

		public async void ThrottleAsync(Func<Task> task)
		{
			if (this.isOneRunning)
				return;

			this.isOneRunning = true;
			if ((DateTime.Now - this.lastTick).TotalMilliseconds < this.milliseconds)
				await Task.Delay(this.milliseconds);

			await task();

			this.lastTick = DateTime.Now;
			this.isOneRunning = false;
		}

		public async void Throttle(Action action)
		{
			if (this.isOneRunning)
				return;

			this.isOneRunning = true;
			if ((DateTime.Now - this.lastTick).TotalMilliseconds < this.milliseconds)
				await Task.Delay(this.milliseconds);

			action();

			this.lastTick = DateTime.Now;
			this.isOneRunning = false;
		}
	}
}
