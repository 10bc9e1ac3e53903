// Stand-in for the Swrve analytics SDK's component: events are queued and, when sent, appended to
// "swrve_events.log" under the data folder; the user's A/B resources are read from
// "swrve_resources.json" there (none when the file is absent).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

public class IapRewards
{
    internal readonly Dictionary<string, long> m_items = new Dictionary<string, long>();

    public void AddItem(string resourceName, long quantity)
    {
        m_items[resourceName] = quantity;
    }
}

public class SwrveComponent : MonoBehaviour
{
    private const int BufferSize = 100;
    private readonly List<string> m_queue = new List<string>();
    private int m_gameId;
    private string m_userId;

    public string AppVersion;
    public string AppStore;
    public Action m_onBufferFullEvent;

    private static string DataFile(string name)
    {
        return Path.Combine(Application.persistentDataPath, name);
    }

    /// <summary>
    /// apiKey is ignored and nothing is sent to a server here, unlike the Swrve SDK, which uses the
    /// key in its requests to Swrve.
    /// </summary>
    public void Init(int gameId, string apiKey, string userId, string appStore)
    {
        m_gameId = gameId;
        m_userId = userId;
        AppStore = appStore;
    }

    private void Queue(string type, object data)
    {
        m_queue.Add(JsonSerializer.Serialize(new Dictionary<string, object> { { "type", type }, { "game", m_gameId }, { "user", m_userId }, { "version", AppVersion }, { "data", data } }));
        if (m_queue.Count >= BufferSize && m_onBufferFullEvent != null)
        {
            m_onBufferFullEvent();
        }
    }

    /// <summary>Takes back events that were queued but not sent before the last quit.</summary>
    public void LoadFromDisk()
    {
        string file = DataFile("swrve_queue.log");
        if (File.Exists(file))
        {
            m_queue.InsertRange(0, File.ReadAllLines(file));
            File.Delete(file);
        }
    }

    private void OnApplicationQuit()
    {
        File.WriteAllLines(DataFile("swrve_queue.log"), m_queue);
    }

    public void SessionStart()
    {
        Queue("session_start", null);
    }

    public void SendQueuedEvents()
    {
        File.AppendAllLines(DataFile("swrve_events.log"), m_queue);
        m_queue.Clear();
    }

    public void UserUpdate(Dictionary<string, string> attributes)
    {
        Queue("user", attributes);
    }

    public void NamedEvent(string name, Dictionary<string, string> payload)
    {
        Queue("event", new Dictionary<string, object> { { "name", name }, { "payload", payload } });
    }

    public void Purchase(string item, string currency, int cost, int quantity)
    {
        Queue("purchase", new Dictionary<string, object> { { "item", item }, { "currency", currency }, { "cost", cost }, { "quantity", quantity } });
    }

    public void Iap(int quantity, string productId, float productPrice, string currency, IapRewards rewards)
    {
        Queue("iap", new Dictionary<string, object> { { "quantity", quantity }, { "product_id", productId }, { "price", productPrice }, { "currency", currency }, { "rewards", rewards.m_items } });
    }

    public void BuyIn(string rewardCurrency, int rewardAmount, double localCost, string localCurrency, string paymentProvider)
    {
        Queue("buy_in", new Dictionary<string, object> { { "reward_currency", rewardCurrency }, { "reward_amount", rewardAmount }, { "local_cost", localCost }, { "local_currency", localCurrency }, { "payment_provider", paymentProvider } });
    }

    public void CurrencyGiven(string givenCurrency, double amount)
    {
        Queue("currency_given", new Dictionary<string, object> { { "given_currency", givenCurrency }, { "given_amount", amount } });
    }

    /// <summary>
    /// onResult or onError runs before this method returns here, while the Swrve SDK calls back
    /// only after its request to the server ends.
    /// </summary>
    public void GetUserResources(Action<Dictionary<string, Dictionary<string, string>>, string> onResult, Action<Exception> onError)
    {
        try
        {
            string file = DataFile("swrve_resources.json");
            var resources = File.Exists(file)
                ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(file))
                : new Dictionary<string, Dictionary<string, string>>();
            onResult(resources, JsonSerializer.Serialize(resources));
        }
        catch (Exception e)
        {
            onError(e);
        }
    }
}
