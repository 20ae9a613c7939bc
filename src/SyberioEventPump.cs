/*
 * Routes named events to registered callbacks, using link and logging settings read as JSON
 * through the CMS client. Loaded links wait in a pending list until an action with their ActionId
 * is registered; Update then moves them into the per-event entry table, so links can arrive before
 * or after their actions. TriggerEvent looks up an event's entry, calls each linked action with
 * the event's parameters and the link's own string parameters, and forwards the event to the
 * analytics manager when the entry is flagged for logging. UnregisterAction strips an action's
 * links and drops entries left with nothing to do.
 */
using UnityEngine;
using System.Collections.Generic;

public class SyberioEventPump : SyberioExplicitSingletonComponent<SyberioEventPump> {

    public class SerializableSettings
    {
        public EventSettings[] Settings;
        public EventActionLink[] Links;
    }

    /// <summary>
    /// Receives the object parameters passed to TriggerEvent together with the Params array of the
    /// link being run.
    /// </summary>
    public delegate void ActionDelegate(object[] eventParams, string[] linkParams);

    public class EventSettings
    {
        public string EventId;
        public bool LogToAnalytics;
    }

    public class EventActionLink
    {
        public string EventId;
        public string ActionId;
        public string[] Params;
    }

    private class EventEntry
    {
        public bool LogToAnalytics;
        public List<EventActionLink> ActionLinks = new List<EventActionLink>();
    }

    /// <summary>
    /// Set when an action is registered or new links are loaded, so ProcessUnhandledLinks skips
    /// scanning the pending list on frames where nothing could have become resolvable.
    /// </summary>
    private bool actionsAddedSinceLastCheck = false;
    /// <summary>
    /// Keyed by EventId; an entry exists once an event has a resolved link or a logging setting.
    /// </summary>
    private Dictionary<string,EventEntry> events = new Dictionary<string,EventEntry>();
    private Dictionary<string,ActionDelegate> actions = new Dictionary<string,ActionDelegate>();
    /// <summary>
    /// Links read from settings whose action has not been registered yet.
    /// </summary>
    private List<EventActionLink> unhandledLinks = new List<EventActionLink>();

    public string CMSPackageId = "Settings";
    public string CMSFilename = "eventSettings";
    public string CMSFallbackResourceName = "Settings/eventSettings";

	// Use this for initialization
	void Start ()
    {
        // Settings are requested only when a CMS client exists and at least one of the package,
        // file or fallback names is set.
        if (SyberioCMSClient.InstanceExists &&
            (!string.IsNullOrEmpty(this.CMSPackageId) ||
            !string.IsNullOrEmpty(this.CMSFilename) ||
            !string.IsNullOrEmpty(this.CMSFallbackResourceName)))
        {
            // While the client is busy the handler is subscribed and runs on a later state change;
            // otherwise it runs at once with the current state.
            if (SyberioCMSClient.Instance.IsBusy)
            {
                SyberioCMSClient.Instance.OnStateChange += this.OnCMSStateChange;
            }
            else
            {
                this.OnCMSStateChange(SyberioCMSClient.Instance.CurrentState);
            }
        }
	}
	
	// Update is called once per frame
	void Update ()
    {
        this.ProcessUnhandledLinks();
	}

    public void RegisterAction(string actionId, ActionDelegate actionDelegate)
    {
        // Replaces any delegate already registered under the same id.
        this.actions[actionId] = actionDelegate;
        this.actionsAddedSinceLastCheck = true;
    }

    public void UnregisterAction(string actionId)
    {
        ActionDelegate actionDelegate = null;
        if (this.actions.TryGetValue(actionId, out actionDelegate))
        {
            // Removed links are dropped rather than returned to the pending list, so registering
            // the action again does not relink them.
            this.actions.Remove(actionId);
            List<string> emptyEvents = new List<string>();
            foreach (KeyValuePair<string, EventEntry> evt in this.events)
            {
                List<EventActionLink> actionLinks = evt.Value.ActionLinks;
                if (actionLinks != null)
                {
                    // Iterates backwards so removals do not shift links not yet visited.
                    for (int i = actionLinks.Count - 1; i >= 0; --i)
                    {
                        EventActionLink actionLink = actionLinks[i];
                        if (actionLink.ActionId == actionId)
                        {
                            actionLinks.Remove(actionLink);
                        }
                    }

                    // Clear an event entry if there are no links and we
                    // are not even logging it. This is usually something
                    // we would only do if mods were un-installed.
                    if (!evt.Value.LogToAnalytics && actionLinks.Count == 0)
                    {
                        emptyEvents.Add(evt.Key);
                    }
                }
            }
            // Entries are removed after the enumeration because changing the dictionary while
            // enumerating it throws.
            foreach (string eventKey in emptyEvents)
            {
                this.events.Remove(eventKey);
            }
        }
    }

    private void ProcessUnhandledLinks()
    {
        if (this.actionsAddedSinceLastCheck && this.unhandledLinks.Count > 0)
        {
            // Walks backwards so RemoveAt keeps the remaining indices valid; links whose action is
            // still missing stay pending for a later pass.
            for(int i = this.unhandledLinks.Count - 1; i >= 0; --i)
            {
                EventActionLink link = this.unhandledLinks[i];
                ActionDelegate actionDelegate = null;
                if (this.actions.TryGetValue(link.ActionId, out actionDelegate))
                {
                    EventEntry evtEntry = null;
                    if (this.events.TryGetValue(link.EventId, out evtEntry))
                    {
                        // Contains compares by reference, so the same link object is never added
                        // twice, but an equal copy would be.
                        if (!evtEntry.ActionLinks.Contains(link))
                        {
                            evtEntry.ActionLinks.Add(link);
                        }
                    }
                    else
                    {
                        evtEntry = new EventEntry();
                        evtEntry.ActionLinks.Add(link);
                        this.events[link.EventId] = evtEntry;
                    }

                    this.unhandledLinks.RemoveAt(i);
                }
            }
        }

        // Cleared even when nothing was resolved, so leftover links are retried only after the
        // next registration or settings load.
        this.actionsAddedSinceLastCheck = false;
    }

    public void TriggerEvent(string eventId, object[] eventParams = null, string st1 = null, string st2 = null, string st3 = null, string[,] analyticsParams = null)
    {
        EventEntry evtEntry = null;
        if (this.events.TryGetValue(eventId, out evtEntry))
        {
            if (evtEntry.ActionLinks != null)
            {
                // Iterates backwards and skips indices past the current count, so an action that
                // removes links from this event, for example through UnregisterAction, does not
                // cause an out-of-range read.
                for (int i = evtEntry.ActionLinks.Count - 1; i >= 0; --i)
                {
                    if (i >= evtEntry.ActionLinks.Count)
                    {
                        continue;
                    }
                    this.actions[evtEntry.ActionLinks[i].ActionId](eventParams, evtEntry.ActionLinks[i].Params);
                }
            }
            // Events with no entry trigger neither actions nor analytics; st1 to st3 and
            // analyticsParams are used only here.
            if (evtEntry.LogToAnalytics && SyberioAnalyticsManager.InstanceExists)
            {
                SyberioAnalyticsManager.Instance.LogEvent(eventId, st1, st2, st3, analyticsParams);
            }
        }
    }



    void OnCMSStateChange(SyberioCMSClient.State state)
    {
        SyberioCMSClient cms = SyberioCMSClient.Instance;
        // Ignores state changes while the client is busy; once it is idle the settings are read
        // once and the handler unsubscribes itself.
        if (!cms.IsBusy)
        {
            SerializableSettings evtSettings = cms.GetCachedObject<SerializableSettings>(this.CMSPackageId, this.CMSFilename, this.CMSFallbackResourceName, SyberioUtils.IOSettings.Json);
            if (evtSettings != null)
            {
                if (evtSettings.Links != null && evtSettings.Links.Length > 0)
                {
                    this.unhandledLinks.AddRange(evtSettings.Links);
                    this.actionsAddedSinceLastCheck = true;
                }
                if (evtSettings.Settings != null && evtSettings.Settings.Length > 0)
                {
                    EventEntry evtEntry;
                    foreach (EventSettings evtSetting in evtSettings.Settings)
                    {
                        if (!this.events.TryGetValue(evtSetting.EventId, out evtEntry))
                        {
                            evtEntry = new EventEntry();
                            this.events[evtSetting.EventId] = evtEntry;
                        }

                        // The entry is created if needed so logging works for events with no links
                        // yet; a later setting with the same EventId overwrites the flag.
                        evtEntry.LogToAnalytics = evtSetting.LogToAnalytics;
                    }
                }
            }
            cms.OnStateChange -= this.OnCMSStateChange;
        }
    }
}
