/*
 * Runs a round-based mini game. StartGame resets the free and paid round counters, calls
 * `_Game.SetupGame` and raises `_OnStartPlaying`. It then runs `OnReadyForNextRound`, either at
 * once or after a delay, which stops the game when `_Game` can't play again and otherwise
 * publishes a free-rounds or round-cost label through string events. `ValidateRound` reads and
 * sets the `played` flag of the `TimeBonus` component on the "Managers" object, so each bonus
 * period allows one round. A local currency counter exists only for the test helpers.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using I2.MiniGames;

namespace I2.MiniGames
{
	#region UnityEvent definitions
	[Serializable]
	public class UnityEventString : UnityEvent<string> { };
	[Serializable]
	public class UnityEventInt : UnityEvent<int> { };
	[Serializable]
	public class UnityEventFloat : UnityEvent<float> { };    
	[Serializable]
	public class UnityEventAudioClip : UnityEvent<AudioClip,float> { };
	[Serializable]
	public class UnityEventTransform : UnityEvent<Transform> { };
	[Serializable]
	public class UnityEventCurrencyCallbk : UnityEvent<int, Action<bool> > { };
	#endregion

	[AddComponentMenu ("I2/MiniGames/Controller")]
	public class MiniGame_Controller : MonoBehaviour
	{
		/// <summary>
		/// The game being driven: `SetupGame`, `CanPlayAnotherRound`, `StartRound` and
		/// `CancelRound` are called on it.
		/// </summary>
		public MiniGame _Game;
		public bool _StartGameOnEnable = false;
		/// <summary>
		/// A positive value schedules the first `OnReadyForNextRound` with `Invoke`, zero calls it
		/// directly, and a negative value skips it entirely.
		/// </summary>
		public float _TimeBeforeStartRound = 0f;

		[Header("Free Rounds")]
		public int _InitialFreeRounds = 1;
		/// <summary>
		/// While this is above zero, `GetCurrentRoundCost` returns 0 and the free-rounds label is
		/// shown instead of the cost label.
		/// </summary>
		private int mNumFreeRounds = 0;
		private int mNumPayedRounds = 0;
		/// <summary>
		/// Gates `OnReadyForNextRound` and `ValidateRound`; only `StartGame` sets it and `StopGame`
		/// clears it.
		/// </summary>
		private bool mIsPlaying = false;

		// Events to define what to execute when:
		public UnityEvent _OnStartPlaying = new UnityEvent();
		public UnityEvent _OnRoundStarted = new UnityEvent();
		public UnityEvent _OnGameOver = new UnityEvent();

		[Multiline]
		public string _FreeRoundsLabelFormat = "{0} left";
		public UnityEventString _OnUpdateFreeRounds = new UnityEventString();

		[Multiline, Header("Purchasable Rounds")]
		public string _CostLabelFormat = "{0} coins for another chance";
		public int _InitialRoundCost = 10;
		public int _ExtraCostPerRound = 5;
		public UnityEventString _OnUpdateRoundCost = new UnityEventString();

		int CurrencyAmount = 0;

		#region TEST CURRENCY
		/// <summary>
		/// Reports the outcome through the callback, matching the `UnityEventCurrencyCallbk`
		/// signature; when funds are short, `CurrencyAmount` is left unchanged.
		/// </summary>
		public void TestConsumeCurrency( int Amount, Action<bool> result )
		{
			if (CurrencyAmount < Amount) {
				result.Invoke( false );
			} else {
				CurrencyAmount -= Amount;
				result.Invoke( true );
			}	
		}

		public void AddCurrency( int Amount )
		{
			CurrencyAmount += Amount;
		}

		public void AddTestCurrency()
		{
			AddCurrency( 25 );	
		}
		#endregion

		public virtual int GetCurrentRoundCost()
		{
			// Example with the defaults 10 and 5: with no free rounds and 2 paid rounds, the cost
			// is 10 + 2*5 = 20.
			if (mNumFreeRounds>0)
				return 0;

			return _InitialRoundCost + mNumPayedRounds*_ExtraCostPerRound;
		}

		public void OnEnable()
		{
			if (_StartGameOnEnable)
				Invoke("StartGame",0f);
		}

		public void StartGame()
		{
			mNumFreeRounds = _InitialFreeRounds;
			mNumPayedRounds = 0;
			mIsPlaying = true;

			// The counters are set before `SetupGame` and `_OnStartPlaying` run, so listeners see
			// the fresh round state.
			_Game.SetupGame();
			_OnStartPlaying.Invoke();


			if (_TimeBeforeStartRound > 0)
			{
				// The method is looked up by its string name, so renaming `OnReadyForNextRound`
				// would silently stop this call.
				Invoke("OnReadyForNextRound", _TimeBeforeStartRound);
			}
			else
			if (_TimeBeforeStartRound >= 0 )
			{
				OnReadyForNextRound();
			}
		}

		public virtual void StopGame()
		{
			mNumFreeRounds = mNumPayedRounds = 0;
			mIsPlaying = false;


			_OnGameOver.Invoke();
		}

		public virtual void ResetGame()
		{
			// Stopping first raises `_OnGameOver` before the restart.
			StopGame();
			StartGame();
		}
		
		public void OnReadyForNextRound()
		{
			// A delayed `Invoke` can arrive after `StopGame`; this guard ignores it.
			if (!mIsPlaying) return;
				
			if (!_Game.CanPlayAnotherRound())
			{
				StopGame();
				return;
			}

			if (mNumFreeRounds>0)
			{
				// With the default format and 1 free round, listeners receive "1 left".
				_OnUpdateFreeRounds.Invoke( string.Format(_FreeRoundsLabelFormat, mNumFreeRounds) );
			}
			else
			{
				_OnUpdateRoundCost.Invoke( string.Format(_CostLabelFormat, GetCurrentRoundCost() ));
			}
		}
		
		public void ValidateRound()
		{
            // The object is looked up by name on each call, so a "Managers" object carrying
            // `TimeBonus` must exist.
            TimeBonus tb = GameObject.Find("Managers").GetComponent<TimeBonus>();
            // If the bonus was already played, the method returns without allowing or denying the
            // round.
            if (tb.played)
                return;

			if (!mIsPlaying)
			{
				DenyRound();
			}
			else
			{
                // `played` is set before the round starts, so any later call returns early;
                // `TimeBonus.Update` also freezes its countdown while `played` is true.
                tb.played = true;

                GameObject fortune = GameObject.Find("TimeBonus");
                // `TimeBonus.CollectReward` sets this scale back to 1.
                fortune.transform.localScale = new Vector3(1.5f, 1.5f, 1f);

                AllowRound();               
            }
		}

		public void AllowRound()
		{
            Sound snd = GameObject.Find("Managers").GetComponent<Sound>();
            snd.PlaySound (1);

			// `_OnRoundStarted` fires before `_Game.StartRound`.
			_OnRoundStarted.Invoke();
			_Game.StartRound();
		}

		public void DenyRound()
		{
			_Game.CancelRound();
		}

	}



	[Serializable]
	public class UnityEventTreasureHunt : UnityEvent<MiniGame_Reward> { };

}
