/*
 * Connects an MQTT client to the broker named in settings, subscribes to every topic under the
 * shared prefix once connected, and hands incoming messages to Main and Info on Unity's main
 * thread. The client's arrival callback stores one topic and payload and raises isInvoke; Update
 * dispatches them by topic and then clears the flag. Update also reconnects whenever the link is
 * down. Some keys publish test messages, which come back through the same subscription.
 */
using LitJson;
using MqttLib;
using System;
using UnityEngine;

public class MqttHelper : MonoBehaviour
{
    private IMqtt _client;
    // Volatile: set on the client thread after data and topic, cleared in Update once they are read.
    private volatile bool isInvoke;
    private string data;
    private string topic;

    void Start()
    {

        _client = MqttClientFactory.CreateClient(LocalSetting.Default.s_MQTTPath, Guid.NewGuid().ToString(), "MQTT_USERNAME", "MQTT_PASSWORD", null);
        _client.Connected += _client_Connected;
        _client.ConnectionLost += _client_ConnectionLost;
        _client.PublishArrived += _client_PublishArrived;
        Debug.Log("Client connecting\n");
        _client.Connect(true);

	}

    private void OnDisable()
    {
        Stop();
    }
    private void OnApplicationQuit()
    {
        Stop();
    }

    void Update()
    {
        // C, W, T and R publish the same messages an outside sender would, so each loops back
        // through the subscription and the switch below; nothing is sent while disconnected.
        if (Input.GetKeyDown(KeyCode.C))
        {
            Publish("braranor/270/flyput/pano/close", string.Empty);
        }

        if (Input.GetKeyDown(KeyCode.W))
        {
            Publish("braranor/270/flyput/pano/closeAllShow", string.Empty);
        }

        if (Input.GetKeyDown(KeyCode.T))
        {
            JsonData fakeData = JsonMapper.ToObject(WebServiceManager.Instance.fake);
            // T sends the first entry of WebServiceManager's fake JSON array, if it has one.
            if (fakeData.Count > 0)
            {
                Publish("braranor/270/flyput/content/show", fakeData[0].ToJson());
            }
        }

        if (Input.GetKeyDown(KeyCode.R))
        {
            Publish("braranor/270/flyput/content/change", string.Empty);
        }

        // Checked every frame, so a lost link is retried on the next frame.
        if (!_client.IsConnected)
        {
            _client.Connect(true);
        }

        if (isInvoke)
        {
            print("Get " + data);
            try
            {
                switch (topic)
                {
                    case "braranor/270/flyput/open":
                        // The open payload is File JSON; as a PanoRotate command it matches
                        // nothing, so in Pano state it only reapplies the current angles.
                        Main.Instance.PanoRotate(data);
                        MqttSender.File file = JsonUtility.FromJson<MqttSender.File>(data);
                        Info.Instance.DownLoadPano(file.path);
                        break;
                    case "braranor/270/flyput/control":
                        MqttSender.CtrlOrder order = JsonUtility.FromJson<MqttSender.CtrlOrder>(data);
                        // dir arrives as its number and ToString gives its name, so frame 0 gives "0"
                        // and dir Up gives "Up"; "1" and "-1" only arise from frame.
                        Main.Instance.PanoRotate(order.frame.ToString());
                        Main.Instance.PanoRotate(order.dir.ToString());
                        break;
                    case "braranor/270/flyput/pano/close":
                        Main.Instance.ClosePano();
                        break;
                    case "braranor/270/flyput/content/show":
                        JsonData showData = JsonMapper.ToObject(data);
                        Main.Instance.OpenAllUI(showData["cover_url"].ToString());
                        break;
                    case "braranor/270/flyput/pano/closeAllShow":
                        Main.Instance.CloseAllUI();
                        break;
                    case "braranor/270/flyput/content/change":
                        print("RE" + data);
                        Main.Instance.Reload();
                        break;
                }
            }
            finally
            {
                // Also after a message that fails to parse, so the next one is handled.
                isInvoke = false;
            }
        }
    }

    private bool _client_PublishArrived(object sender, PublishArrivedArgs e)
    {
        // Only one message is held at a time: any that arrives before Update clears isInvoke is
        // dropped, though true is still returned. Data and topic are written before the volatile
        // flag so Update sees both.
        if (!isInvoke)
        {
            data = (string)e.Payload;
            topic = e.Topic;
            isInvoke = true;
        }
        return true;
    }

    private void _client_ConnectionLost(object sender, EventArgs e)
    {
        Debug.Log("Client connection lost\n");
    }

    private void _client_Connected(object sender, EventArgs e)
    {
        Debug.Log("Client connected\n");
        // Subscribing on each Connected event, not once in Start, renews the subscription whenever
        // Update reconnects.
        _client.Subscribe("braranor/270/flyput/#", QoS.BestEfforts);
    }
    private void Stop()
    {
        if (_client.IsConnected)
        {
            Debug.Log("Client disconnecting\n");
            _client.Disconnect();
            Debug.Log("Client disconnected\n");
        }
    }
    public void Publish(string topic, string msg)
    {
        // When not connected, the message is dropped without notice.
        if (_client.IsConnected)
        {
            _client.Publish(topic, (MqttPayload)msg, QoS.BestEfforts, false);
        }
    }
}
