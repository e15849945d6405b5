// Stands in for I2 MiniGames' prize wheel (MiniGame) and its slices (MiniGame_Reward).
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace I2.MiniGames
{
    // A slice of the wheel with its weight.
    public class MiniGame_Reward : MonoBehaviour
    {
        public float Probability = 1;
    }

    // The wheel: StartRound turns it for _SpinTime seconds, then picks a slice by weight and hands its index to _OnRewardSelected.
    public class MiniGame : MonoBehaviour
    {
        public MiniGame_Reward[] _Rewards;
        public UnityEvent<int> _OnRewardSelected = new UnityEvent<int>();
        public float _SpinTime = 2f;

        bool spinning;

        public void SetupGame()
        {
            CancelRound();
        }

        public bool CanPlayAnotherRound()
        {
            return !spinning;
        }

        public void StartRound()
        {
            if (spinning) return;
            spinning = true;
            StartCoroutine("Spin");
        }

        public void CancelRound()
        {
            StopCoroutine("Spin");
            spinning = false;
        }

        IEnumerator Spin()
        {
            yield return new WaitForSeconds(_SpinTime);
            spinning = false;
            int idx = PickReward();
            if (idx >= 0) _OnRewardSelected.Invoke(idx);
        }

        int PickReward()
        {
            if (_Rewards == null || _Rewards.Length == 0) return -1;
            float total = 0;
            foreach (var r in _Rewards) total += r != null ? Mathf.Max(0f, r.Probability) : 0f;
            if (total <= 0) return Random.Range(0, _Rewards.Length);
            float roll = Random.Range(0f, total), sum = 0;
            for (int i = 0; i < _Rewards.Length; i++)
            {
                sum += _Rewards[i] != null ? Mathf.Max(0f, _Rewards[i].Probability) : 0f;
                if (roll < sum) return i;
            }
            for (int i = _Rewards.Length - 1; i >= 0; i--)
                if (_Rewards[i] != null && _Rewards[i].Probability > 0) return i;
            return _Rewards.Length - 1;
        }
    }
}
