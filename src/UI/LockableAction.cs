/*
 * Wraps a parameterless invoker so that calls can be held back. While the action's LockCounter is
 * locked, Execute only records that a run is due, and any number of such calls collapse into one.
 * A Resume whose Unlock returns true then runs the invoker once if a run was recorded. The static
 * helpers apply the same operations to each non-null entry of a list.
 */
using System;
using System.Collections.Generic;
using CysaTor.Collections;

namespace CysaTor.UI {
	/// <summary>処理の呼び出しをロックしたり、遅らせて実行できる操作を表す。</summary>
	public class LockableAction {
		private LockCounter suspendingLockCounter;
		/// <summary>
		/// Set by Execute while suspended, cleared after the deferred run in Resume.
		/// </summary>
		private bool needsExecute;

		/// <summary><see cref="LockableAction" /> クラスのインスタンスを初期化する。</summary>
		/// <param name="invoker">処理を実行する操作を含む <see cref="ActionInvoker" /> デリゲートのインスタンス。</param>
		public LockableAction(ActionInvoker invoker) {
			if (invoker == null) {
				throw new ArgumentNullException("invoker");
			}
			this.Invoker = invoker;
		}

		public ActionInvoker Invoker { get; private set; }

		/// <summary>処理が遅延されている状態であるかを表す値を取得する。</summary>
		/// <value>処理が遅延されている状態であれば <c>true</c>。そうでなければ <c>false</c>。</value>
		public bool Suspending { get { return this.suspendingLockCounter != null && this.suspendingLockCounter.IsLocked; } }

		/// <summary>指定した <see cref="LockableAction" /> オブジェクトの実行を要求する。</summary>
		public static void Execute(IList<LockableAction> actions) {
			if (actions == null) {
				throw new ArgumentNullException("actions");
			}
			foreach (var a in actions) {
				if (a != null) {
					a.Execute();
				}
			}
		}

		/// <summary>指定した <see cref="LockableAction" /> オブジェクトの実行を遅延させる。</summary>
		public static void Suspend(IList<LockableAction> actions) {
			if (actions == null) {
				throw new ArgumentNullException("actions");
			}
			foreach (var a in actions) {
				if (a != null) {
					a.Suspend();
				}
			}
		}

		/// <summary>指定した <see cref="LockableAction" /> オブジェクトの遅延を逆順に解除する。遅延していた action の実行を必要であれば行う。</summary>
		public static void Resume(IList<LockableAction> actions) {
			if (actions == null) {
				throw new ArgumentNullException("actions");
			}
			// A list suspended front to back is resumed back to front, so deferred runs happen in
			// reverse list order.
			foreach (var a in LightweightListHelper.Reverse(actions)) {
				if (a != null) {
					a.Resume();
				}
			}
		}

		/// <summary>この <see cref="LockableAction" /> オブジェクトの実行を要求する。</summary>
		public void Execute() {
			if (this.suspendingLockCounter != null && this.suspendingLockCounter.IsLocked) {
				this.needsExecute = true;
				return;
			}
			this.Invoker();
		}

		/// <summary>この <see cref="LockableAction" /> オブジェクトの実行を遅延させる。</summary>
		public void Suspend() {
			// Created on first use, so an action that was never suspended keeps it null and Resume
			// does nothing.
			if (this.suspendingLockCounter == null) {
				this.suspendingLockCounter = new LockCounter();
			}
			this.suspendingLockCounter.Lock();
		}

		/// <summary>この <see cref="LockableAction" /> オブジェクトの遅延を解除する。遅延していた action の実行を必要であれば行う。</summary>
		public void Resume() {
			if (this.suspendingLockCounter != null && this.suspendingLockCounter.Unlock()) {
				if (this.needsExecute) {
					this.Execute();
					// Cleared only after Execute returns, so if the invoker throws, the run stays
					// recorded.
					this.needsExecute = false;
				}
			}
		}
	}
}
