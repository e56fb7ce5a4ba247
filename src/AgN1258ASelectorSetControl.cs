/*
 * Drives the selector set over Context.Cuio. The constructor builds selectors from a preset,
 * capped at DEFAULT_SELECTOR_CAPACITY, and subscribes to each one's events. SetUp does nothing
 * unless operable. With an enabled selector it activates the hardware, applies the LED switch,
 * sets up each selector, registers a port wrapper provider and idles the enabled output ports.
 * Without one it clears autoDetection and shuts down. Changes are signalled on StateChanged
 * through a swappable notifier: during setup, shutdown and abort a delay notifier collapses all
 * notifications into at most one Set. ActiveChanged fires only when activeState actually flips.
 */
using System;
using System.Threading;

using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	using AgN1258ASelectorSet	= Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.AgN1258ASelectorSet;

	/// <summary>
	/// AgN1258A オートセレクタを制御するクラスです．
	/// </summary>
	public class AgN1258ASelectorSetControl : Setup, Spa.Functions.IExternalResourceControl, IAgN1258ASelectorSetControl, Spa.Functions.ServiceInterface.IExternalResourceControl
	{		
		/// <summary>
		/// 新しいインスタンスを初期化します．
		/// </summary>
		/// <param name="context">このインスタンスがセットアップを行うコンテキスト．</param>
		public AgN1258ASelectorSetControl(ISetupContext context)
			: this(context, new AgN1258ASelectorSetPreset()) { }
		
		
		/// <summary>
		/// 新しいインスタンスを初期化します．
		/// </summary>
		/// <param name="context">このインスタンスがセットアップを行うコンテキスト．</param>
		/// <param name="preset">構成の初期値．</param>
		public AgN1258ASelectorSetControl(ISetupContext context, AgN1258ASelectorSetPreset preset)
			: base(context)
		{
			Throw.ForNullArgs(preset);
			
			this.operable = false;
			this.autoDetection = preset.AutoDetection;
			this.selectors = new AgN1258ASelectorSet();

			// The loop is bounded by both the preset length and the capacity. A preset holding 3
			// selector entries yields only 1 selector, and an empty preset yields none.
			for (int i = 0; i < preset.Selectors.Length && i < DEFAULT_SELECTOR_CAPACITY; i++)
			{
				AgN1258ASelector selector = new AgN1258ASelector(context, preset.Selectors[i]);
				selector.EnabledChanged		+= selector_EnabledChanged;
				selector.StatusChanged		+= selector_StatusChanged;
				// Diagnosing and Diagnosed route to BeginDiagnosis and EndDiagnosis, so a
				// selector's diagnosis shuts the whole set down and then sets it up again.
				selector.Diagnosing			+= BeginDiagnosis;
				selector.Diagnosed			+= EndDiagnosis;
				selectors.Add(selector);
			}

			// The event starts unsignalled, and outside setup, shutdown and abort the instant
			// notifier sets it immediately on each change.
			this.stateChanged		= new AutoResetEvent(false);
			this.stateChangedNotifier = new AutoResetEventInstantNotifier(stateChanged);
			this.activeState		= ActiveState.Inactive;
			// Subscribing the no-op Fallback keeps these private events non-null, so they are
			// raised below without a null check.
			this.onActiveChanged	+= Fallback;
			this.communicationErrorOccurred = new AutoResetEvent(false);
			this.onCommandIssuing	+= Fallback;
			this.onCommandIssued 	+= Fallback;
		}



		#region - IAgN1258ASelectorSetControl members -

		/// <summary>
		/// 接続機器のセットアップが行われたかどうかを示す値を取得します．
		/// </summary>
		public bool Active
		{
			get { return activeState == ActiveState.Active; }
		}


		/// <summary>
		/// 自動認識モードを適用可能か示す値を取得します．
		/// </summary>
		public bool AutoDetectionApplicable
		{
			// This holds when at least one selector within the counted range is Enabled.
			get { return HasEnabledSelector(); }
		}


		/// <summary>
		/// 自動認識モードかどうかを示す値を取得または設定します．
		/// </summary>
		public bool AutoDetection
		{
			get { return autoDetection; }
			set { autoDetection = value; }
		}


		/// <summary>
		/// 接続機器のセットアップが可能かどうかを示す値を取得または設定します．
		/// </summary>
		public bool Operable
		{
			get { return operable; }
			set { operable = value; }
		}


		/// <summary>
		/// 接続機器を制御するインターフェイスを取得します．
		/// </summary>
		IAgN1258ASelectorSet IAgN1258ASelectorSetControl.Selectors
		{
			get { return selectors; }
		}
		
		/// <summary>
		/// This returns the same set object as the interface property, typed as the concrete class.
		/// </summary>
		public AgN1258ASelectorSet Selectors
		{
			get { return selectors; }
		}


		/// <summary>
		/// このインスタンスに登録された AutoResetEvent の取得または設定をします。このインスタンスではこのプロパティを次の動作で取り扱います。Reset()以外ではこのインスタンスはStateChangedをResetしません。また、StateChangedがSetとなった時は必ずActive、Statusのどちらかが変化しています。Reset()を行った直後は、必ずStateChangedはResetされています。
		/// </summary>
		public AutoResetEvent StateChanged
		{
			get { return stateChanged; }
		}


		/// <summary>
		/// オートセレクタとの通信でエラーが発生し、接続機器のセットアップに失敗したことを通知する AutoResetEvent を取得します。
		/// </summary>
		public AutoResetEvent CommunicationErrorOccurred
		{
			get { return communicationErrorOccurred; }
		}


		/// <summary>
		/// Active が変化したときに発生するイベントです．
		/// </summary>
		public event EventHandler ActiveChanged
		{
			add		{ onActiveChanged		+= value; }
			remove	{ onActiveChanged		-= value; }
		}
		
		
		/// <summary>
		/// コマンド発行の直前に発生するイベントです．
		/// </summary>
		public event EventHandler CommandIssuing
		{
			add		{ onCommandIssuing		+= value; }
			remove	{ onCommandIssuing		-= value; }
		}


		/// <summary>
		/// コマンド発行の直後に発生するイベントです．
		/// </summary>
		public event EventHandler CommandIssued
		{
			add		{ onCommandIssued		+= value; }
			remove	{ onCommandIssued		-= value; }
		}
		
		
		/// <summary>
		/// 接続された装置の自動認識が必要かどうかを確かめます．
		/// </summary>
		/// <returns>接続された装置の上で自動認識を行う場合に true.</returns>
		public bool TestAutoDetection()
		{
			// Queries the mainframe for its digital I/O control mode with the ERMOD query and
			// parses the reply.
			int mode = QueryDigitalIOControlMode();
			// The DigitalIO test is made first, so a mode that passes it returns the stored flag
			// even if it would also pass the selector-control test.
			if (DigitalPortMode.DigitalIO.Test(mode)) return this.autoDetection;		// 最後にチェックした設定から要求する．
			if (DigitalPortMode.AgN1258ASelectorControl.Test(mode)) return true;		// オートセレクタが接続されているなら自動認識を行う．
			return this.autoDetection;													// 最後にチェックした設定から要求する．
		}
		
		
		/// <summary>
		/// 自動認識オプション機器のセットアップを実行します．
		/// </summary>
		public void Run()
		{
			// Idle runs even when SetUp returned early because the control was not operable, but
			// it is skipped if SetUp throws.
			SetUp();
			Idle();
		}


		/// <summary>
		/// 通信が不可能であるという情報をデバイスに通知します．オートセレクタとの通信でエラーが発生し、接続機器のセットアップに失敗した際に呼び出すと、接続機器のActive/Inactive状態を更新します。
		/// </summary>
		public void AbortCommunication()
		{
			// A delay notifier is swapped in so that changes raised by the selectors while they
			// abort produce a single StateChanged signal at the end.
			AutoResetEventDelayNotifier notifier = new AutoResetEventDelayNotifier(stateChanged);
			this.stateChangedNotifier = notifier;
			try
			{
				for (int i = 0; i < Count(selectors); i++)
					selectors[i].AbortCommunication();
				
				// The error event is set before the provider is cleared and the state changes, so
				// a waiter sees the failure whether or not Active changes.
				this.communicationErrorOccurred.Set();
				Context.Configuration.Accessory.SelectorPortMapProvider.AgN1258A = null;
					
				// ActiveChanged is raised only on an Active to Inactive transition; a repeated
				// abort raises nothing.
				if (this.activeState != ActiveState.Inactive)
				{
					this.activeState = ActiveState.Inactive;
					onActiveChanged(this, EventArgs.Empty);
				}
			}
			finally
			{
				// The finally block sets the event once if anything notified, and it restores the
				// instant notifier even when an abort call throws.
				notifier.DecideNotice();
				this.stateChangedNotifier = new AutoResetEventInstantNotifier(this.stateChanged);
			}
		}
		
		
		/// <summary>
		/// 通信が不可能であるという情報をデバイスに通知します．
		/// </summary>
		public void AbortCommunication(ExternalResourceCommunicationException e)
		{
			// The exception is rethrown so that catch order can dispatch on its type. Selector and
			// mainframe-reset failures mark the set inactive, and other communication exceptions
			// are ignored.
			try { throw e; }
			catch (AgN1258ACommunicationException) { AbortCommunication(); }
			catch (MainFrameResetException) { AbortCommunication(); }
			catch (ExternalResourceCommunicationException) { }	// rethrow されない異常については例外が発生した直後の対処はしない。
		}


		/// <summary>
		/// 現在の構成を記録するオブジェクトを記録します．
		/// </summary>
		/// <returns>現在の構成を記録したオブジェクト．</returns>
		public AgN1258ASelectorSetPreset Preserve()
		{
			return new AgN1258ASelectorSetPreset(autoDetection, PreserveSelectors());
		}


		/// <summary>
		/// 指定されたオブジェクトに格納された構成を適用します．
		/// </summary>
		/// <param name="preset">格納された構成を記録したオブジェクト．</param>
		public void Restore(AgN1258ASelectorSetPreset preset)
		{
			autoDetection = preset.AutoDetection;
			// Extra preset entries beyond the current selectors are ignored, and selectors without
			// a matching entry keep their state.
			for (int i = 0; i < preset.Selectors.Length && i < Count(selectors); i++)
				selectors[i].Restore(preset.Selectors[i]);
			
			// The notification is instant unless this runs inside setup, shutdown or abort.
			stateChangedNotifier.Notify();
		}


		/// <summary>
		/// 接続機器の切断処理に移行することを伝えます．
		/// </summary>
		public void Terminate()
		{
			operable = false;
		}
		
		
		/// <summary>
		/// 手動でのセットアップではないことを伝えます．
		/// </summary>
		public void Sync()
		{
			operable = true;
		}
		
		
		/// <summary>
		/// 接続機器のセットアップを不可能な状態にします．
		/// </summary>
		public void Reset()
		{
			operable = false;
			// Reset is the only place the event is cleared, so after it StateChanged is
			// unsignalled.
			stateChanged.Reset();
		}
		
		
		/// <summary>
		/// 接続機器のセットアップ処理を実行します．
		/// </summary>
		public override void SetUp()
		{
			// While not operable, for example after Terminate or Reset and before Sync, setup is
			// skipped entirely.
			if (!operable) return;
			
			if (HasEnabledSelector())
			{
				// Only a SetupException triggers the shutdown before it is rethrown; other
				// exceptions propagate with the hardware left as it was.
				try		{ StartupAndSetUp(); }
				catch (SetupException) { Shutdown(); throw; } 
			}
			else
			{
				// With no enabled selector, auto-detection cannot apply, so the flag is cleared
				// and the hardware is deactivated.
				autoDetection = false;
				Shutdown();
			}
		}
		
		#endregion
		
			
		#region - Privates -
		
		#region - Events -
	
		private event EventHandler onActiveChanged;
		private event EventHandler onCommandIssuing;
		private event EventHandler onCommandIssued;
	
		#endregion
		
		
		#region - Keeps -
	
		/// <summary>
		/// Count caps every loop over the set to this value, so at most one selector is ever used.
		/// </summary>
		private const int DEFAULT_SELECTOR_CAPACITY = 1;
		
		/// <summary>
		/// SetUp is gated by this flag; Sync sets it, and Terminate and Reset clear it.
		/// </summary>
		private bool operable;
		private bool autoDetection;

		private AgN1258ASelectorSet selectors;
		
		private AutoResetEvent stateChanged;
		/// <summary>
		/// This is replaced by a delay notifier for the length of each setup, shutdown or abort,
		/// then set back to an instant one.
		/// </summary>
		private AutoResetEventNotifier stateChangedNotifier;

		private ActiveState activeState;
		private AutoResetEvent communicationErrorOccurred;
		
		#endregion
		
		
		#region - Privates -

		private AgN1258ASelectorPreset[] PreserveSelectors()
		{
			// The array has one entry per counted selector, so with capacity 1 it holds at most
			// one preset.
			AgN1258ASelectorPreset[] presets = new AgN1258ASelectorPreset[Count(selectors)];
			for (int i = 0; i < presets.Length; i++)
				presets[i] = selectors[i].Preserve();
			return presets;
		}


		private bool HasEnabledSelector()
		{
			for (int i = 0; i < Count(selectors); i++)
			{
				if (selectors[i].Enabled) return true;
			}
			return false;
		}


		private int QueryDigitalIOControlMode()
		{
			// The buffer is cleared first so the string read back is the reply to this query and
			// not leftover output.
			Context.Cuio.ClearBuffer();
			
			Context.Cuio.Write(new ErmodQ());

			return ErmodQR.Parse(Context.Cuio.ReadAsString()).Mode;
		}


		private void StartupAndSetUp()
		{
			AutoResetEventDelayNotifier notifier = new AutoResetEventDelayNotifier(stateChanged);
			this.stateChangedNotifier = notifier;
			try
			{
				// Issuing and Issued bracket every command written below, and Issued sits in a
				// finally block so it fires even when a command fails.
				onCommandIssuing(this, EventArgs.Empty);
				try
				{
					// Errors are cleared before activation so ThrowOnError reports only failures
					// caused by the activation.
					Context.Cuio.ClearError();
			
					AgN1258ASelector.Activate(Context.Cuio);
					ThrowOnError();
		
					ApplyStatusLedSwitch();
					
					for (int i = 0; i < Count(selectors); i++)
						selectors[i].SetUp();
					
					// This reads selectors[0]. From SetUp an enabled selector was already found,
					// so the set is not empty.
					Context.Configuration.Accessory.SelectorPortMapProvider.AgN1258A = new AgN1258ASelectorPortWrapperProvider(selectors[0]);
					ChannelUnitPort[] outputPorts = GetEnabledOutputPorts();
					SelectorPortWrapperCollector wrappers = Context.Configuration.Accessory.SelectorPortMapProvider.Create();
					for (int i = 0; i < outputPorts.Length; i++)
						wrappers.Wrap(outputPorts[i]).Idle(Context.Cuio);
					// Completion is awaited only when at least one port was sent to idle.
					if (outputPorts.Length > 0)
						WaitForCompletion();
				}
				finally
				{
					onCommandIssued(this, EventArgs.Empty);
				}
				
				// Active is reached only after every command succeeded; if one throws, activeState
				// is left unchanged.
				if (this.activeState != ActiveState.Active)
				{
					this.activeState = ActiveState.Active;
					onActiveChanged(this, EventArgs.Empty);
				}
			}
			finally
			{
				notifier.DecideNotice();
				this.stateChangedNotifier = new AutoResetEventInstantNotifier(this.stateChanged);
			}
		}


		private void Shutdown()
		{
			AutoResetEventDelayNotifier notifier = new AutoResetEventDelayNotifier(stateChanged);
			this.stateChangedNotifier = notifier;
			try
			{
				AgN1258ASelector.Inactivate(Context.Cuio);
				
				for (int i = 0; i < Count(selectors); i++)
					selectors[i].Shutdown();
				
				Context.Configuration.Accessory.SelectorPortMapProvider.AgN1258A = null;
		
				if (this.activeState != ActiveState.Inactive)
				{
					this.activeState = ActiveState.Inactive;
					onActiveChanged(this, EventArgs.Empty);
				}
			}
			finally
			{
				notifier.DecideNotice();
				this.stateChangedNotifier = new AutoResetEventInstantNotifier(this.stateChanged);
			}
		}


		private void ApplyStatusLedSwitch()
		{
			// If the configured LED switch is not one of Switch.Set, an index of -1 falls back to
			// Switch.On.
			int index = Switch.Set.IndexOf(Context.Configuration.Accessory.LedSwitch);
			Context.Cuio.Write(new Erhpl(index < 0 ? Switch.On : Switch.Set[index]));
		}
			
			
		private ChannelUnitPort[] GetEnabledOutputPorts()
		{
			System.Collections.Generic.List<ChannelUnitPort> ports = new System.Collections.Generic.List<ChannelUnitPort>();
			for (int i = 0; i < Count(selectors); i++)
			{
				if (selectors[i].Enabled)
				{
					// Each enabled selector contributes the configured port for its output
					// channel, and channels with no port are skipped.
					ChannelUnitPort port = Context.Configuration.Ports[selectors[i].OutputChannel];
					if (port != null) ports.Add(port);
				}
			}
			return ports.ToArray();
		}
		
		#endregion
		
		
		/// <summary>
		/// 使用可能チャンネルのリストの変化を通知します．
		/// </summary>
		private void selector_EnabledChanged(object sender, EventArgs args)
		{
			// When the last enabled selector is disabled, auto-detection is switched off as well.
			if (!HasEnabledSelector()) autoDetection = false;
			stateChangedNotifier.Notify();
		}
		
		/// <summary>
		/// セレクタの状態の変化を通知します．
		/// </summary>
		private void selector_StatusChanged(object sender, EventArgs args)
		{
			stateChangedNotifier.Notify();
		}
		
		/// <summary>
		/// 前処理として停止処理を行います．
		/// </summary>
		private void BeginDiagnosis(object sender, EventArgs args)
		{
			Shutdown();
			// After shutdown, the Cl command is written to clear all channels before diagnosis
			// proceeds.
			ClearAllChannel();
		}
		
		/// <summary>
		/// 後処理として再度セットアップを行います．
		/// </summary>
		private void EndDiagnosis(object sender, EventArgs args)
		{
			Shutdown();
			// EndDiagnosis shuts down first, so setup always starts from an inactive state; as in
			// SetUp, a SetupException shuts down again and is rethrown.
			try		{ StartupAndSetUp(); }
			catch (SetupException) { Shutdown(); throw; } 
			Idle();
		}
		
		
		/// <summary>
		/// 既定のイベントハンドラ．何もしません．
		/// </summary>
		private static void Fallback(object sender, EventArgs args)
		{
		}
		
		
		private void Idle()
		{
			PortControl portControl = new PortControl(Context);
			portControl.Idle();
		}

		private void ClearAllChannel()
		{
            Context.Cuio.Write(new Cl());
		}
		
		
		private static int Count(AgN1258ASelectorSet selectors)
		{
			// For example, a set of 3 counts as 1 and an empty set counts as 0.
			return Math.Min(DEFAULT_SELECTOR_CAPACITY, selectors.Count);
		}
		
		
		#region - Inner classes -		

		private abstract class AutoResetEventNotifier
		{
			protected AutoResetEvent target;
			
			public AutoResetEventNotifier(AutoResetEvent target)
			{
				Throw.ForNull(target);
				this.target = target;
			}
			
			public abstract void Notify();
		}
		
		private class AutoResetEventInstantNotifier : AutoResetEventNotifier
		{
			public AutoResetEventInstantNotifier(AutoResetEvent target)
				: base(target)
			{
			}
			
			public override void Notify()
			{
				target.Set();
			}
		}
		
		/// <summary>
		/// Notify only records that a change happened. DecideNotice then sets the target once, so
		/// three notifications during a setup produce a single Set and none produce no Set.
		/// </summary>
		private class AutoResetEventDelayNotifier : AutoResetEventNotifier
		{
			private bool notified;
			
			public AutoResetEventDelayNotifier(AutoResetEvent target)
				: base(target)
			{
				this.notified = false;
			}
			
			public void DecideNotice()
			{
				if (notified)
					target.Set();
			}
			
			public override void Notify()
			{
				notified = true;
			}
		}
		#endregion

		private enum ActiveState
		{
			Active,
			Inactive,
		}

		#endregion
	}
}
