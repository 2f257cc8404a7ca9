/*
 * Wraps Android's callback-based runtime permission request in a Task. CheckAndAskForPermissions
 * checks each permission and returns at once if all are granted. Otherwise it asks for the denied
 * ones under a fresh request code kept in currentRequests. OnRequestPermissionsResult must then be
 * called with the activity's result to complete or cancel the matching Task and drop its entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DalsaVia.Droid.Helper;
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Util;

namespace DalsaVia.Droid.Helper
{
    public class AndroidPermissions
    {
        private readonly IDictionary<int, RequestState> currentRequests = new Dictionary<int, RequestState>();
        /// <summary>
        /// Same as the enumerable overload, but copies the result into a mutable dictionary.
        /// </summary>
        public async Task<IDictionary<string, Permission>> CheckAndAskForPermissions(Activity activity, params string[] permissions) => (await CheckAndAskForPermissions(activity, (IEnumerable<string>)permissions)).ToDictionary(kv => kv.Key, kv => kv.Value);

        public Task<IReadOnlyDictionary<string, Permission>> CheckAndAskForPermissions(Activity activity, IEnumerable<string> permissions)
        {
            var currentPermissions = new Dictionary<string, Permission>();
            foreach (var permission in permissions)
            {
                currentPermissions[permission] = ContextCompat.CheckSelfPermission(activity, permission);
            }

            // An empty list also counts as all granted and yields an empty dictionary.
            if (currentPermissions.All(kv => kv.Value == Permission.Granted))
            {
                var roPerm = currentPermissions;
                currentPermissions = null;
                return Task.FromResult((IReadOnlyDictionary<string, Permission>)new ReadOnlyDictionary<string, Permission>(roPerm));
            }

            var rnd = new Random();
            int requestCode;
            do
            {
                // Codes are masked to 0–255 and redrawn until unused, so pending requests never
                // share a code.
                requestCode = rnd.Next() & 0xff;
            }
            while (currentRequests.ContainsKey(requestCode));

            // The state keeps the full map, so granted entries survive when only the denied ones
            // are requested.
            var state = new RequestState { CurrentPermissions = currentPermissions };
            currentRequests.Add(requestCode, state);

            var requestPermissions = currentPermissions.Where(kv => kv.Value == Permission.Denied).Select(kv => kv.Key).ToArray();

            ActivityCompat.RequestPermissions(activity, requestPermissions, requestCode);

            return state.TaskCompletionSource.Task;
        }

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Codes not issued here are ignored; a matched request is removed before it completes,
            // so each code completes once.
            if (currentRequests.TryGetValue(requestCode, out var state))
            {
                currentRequests.Remove(requestCode);

                // An empty result means the request was interrupted; the Task is cancelled, so
                // awaiting callers get a TaskCanceledException.
                if (permissions.Length == 0)
                {
                    Log.Warn("AIT2_PERMISSION", "RequestPermissions wurde unterbrochen.");
                    state.TaskCompletionSource.TrySetCanceled();
                    return;
                }

                if (permissions.Length != grantResults.Length)
                {
                    Log.Warn("AIT2_PERMISSION", "permissions.Length != grantResults.Length");
                    state.TaskCompletionSource.TrySetCanceled();
                    return;
                }

                for (var i = 0; i < permissions.Length; i++)
                {
                    // Results overwrite only the returned entries: {camera: Granted, location:
                    // Denied}, with location now granted, becomes both Granted.
                    state.CurrentPermissions[permissions[i]] = grantResults[i];
                }

                state.TaskCompletionSource.TrySetResult(new ReadOnlyDictionary<string, Permission>(state.CurrentPermissions));
            }
        }

        private class RequestState
        {
            public IDictionary<string, Permission> CurrentPermissions { get; set; }
            public TaskCompletionSource<IReadOnlyDictionary<string, Permission>> TaskCompletionSource { get; }

            public RequestState()
            {
                TaskCompletionSource = new TaskCompletionSource<IReadOnlyDictionary<string, Permission>>();
            }
        }
    }
}
