// Stand-in for the hot-key part of the MouseKeyboardMonitor library (not served here):
// a set of keys that raises OnHotKeysDownOnce once each time all of its keys are down,
// and a listener that hands the keys of a GlobalHooker to its sets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MouseKeyboardMonitor.WinApi;

namespace MouseKeyboardMonitor.HotKeys
{
    public class HotKeyArgs : EventArgs
    {
    }

    public class HotKeySet
    {
        private readonly List<Keys> _keys;
        private readonly List<List<Keys>> _exclusiveOrKeys = new List<List<Keys>>();
        private readonly HashSet<Keys> _keysDown = new HashSet<Keys>();
        private bool _allDown = false;

        public event EventHandler<HotKeyArgs> OnHotKeysDownOnce;

        public HotKeySet(IEnumerable<Keys> keys)
        {
            _keys = keys.ToList();
        }

        //either key of the group satisfies the set, as one key
        public void RegisterExclusiveOrKey(IEnumerable<Keys> keys)
        {
            _exclusiveOrKeys.Add(keys.ToList());
        }

        internal void KeyChanged(Keys key, bool isDown)
        {
            if (!_keys.Contains(key))
                return;

            if (isDown)
                _keysDown.Add(key);
            else
                _keysDown.Remove(key);

            bool allDown = _keys.All(k => _keysDown.Contains(k) || _exclusiveOrKeys.Any(g => g.Contains(k)))
                && _exclusiveOrKeys.All(g => g.Any(_keysDown.Contains));

            bool fire = allDown && !_allDown;
            _allDown = allDown;
            if (fire && OnHotKeysDownOnce != null)
                OnHotKeysDownOnce(this, new HotKeyArgs());
        }
    }

    public class HotKeySetCollection : List<HotKeySet>
    {
    }

    public class HotKeySetsListener : IDisposable
    {
        private readonly HotKeySetCollection _sets;
        private readonly GlobalHooker _hooker;

        public HotKeySetsListener(HotKeySetCollection sets, GlobalHooker hooker)
        {
            _sets = sets;
            _hooker = hooker;
            _hooker.KeyChanged += keyChanged;
        }

        public void Start()
        {
            _hooker.Start();
        }

        private void keyChanged(Keys key, bool isDown)
        {
            foreach (HotKeySet set in _sets)
                set.KeyChanged(key, isDown);
        }

        public void Dispose()
        {
            _hooker.KeyChanged -= keyChanged;
            _hooker.Dispose();
        }
    }
}
