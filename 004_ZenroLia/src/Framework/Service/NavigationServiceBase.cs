/*
 * Maps GUIDs from NavigationComAttribute to types, resolves the chosen type from the service
 * provider and switches the current component under a lock. Subclasses filter targets in
 * IsValidTarget and display them in OnSwitched.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace ZenroLia.Framework.Service
{
    public abstract class NavigationServiceBase
    {
        private readonly IServiceProvider _provider;
        private INavigationCom? _currentCom;
        private string? _currentGuid;
        private bool _mapLoaded;

        private readonly ConcurrentDictionary<string, Type> _coms
            = new();

        private readonly object _lock = new();

        protected NavigationServiceBase(IServiceProvider provider)
        {
            _provider = provider;
        }

        protected virtual bool IsValidTarget(INavigationCom target) => true;
        protected virtual void OnSwitched(INavigationCom target, string guid) { }

        protected void LoadMap()
        {
            // Checked again inside the lock so that concurrent callers scan only once.
            if (_mapLoaded) return;
            lock (_lock)
            {
                if (_mapLoaded) return;

                var comTypes = TypeScanner.GetTypesWithAttribute<NavigationComAttribute>();

                foreach (var (type, attr) in comTypes)
                {
                    // TryAdd keeps the first type found for a GUID; later classes with the same
                    // GUID are ignored.
                    _coms.TryAdd(attr.GUID, type);
                }
                _mapLoaded = true;
            }
        }

        protected void GoToInternal(string guid)
        {
            lock (_lock)
            {
                SwitchTo(guid);
            }
        }

        private void SwitchTo(string guid)
        {
            // Unknown GUIDs return without error.
            if (!_coms.TryGetValue(guid, out var comType))
                return;

            // GetRequiredService throws if the type is not registered; a resolved object that is
            // not an INavigationCom is skipped.
            if (_provider.GetRequiredService(comType) is not INavigationCom target)
                return;

            if (!IsValidTarget(target))
                return;

            // The old component's Exit receives the new GUID, then OnSwitched displays the target,
            // then Enter receives the previous GUID, which is null on the first switch.
            _currentCom?.Exit(guid);
            OnSwitched(target, guid);

            target.Enter(_currentGuid);

            _currentCom = target;
            _currentGuid = guid;
        }
    }
}
