/*
 * ServerCreate opens a TCP listener on port 8080 on all interfaces and creates empty client lists.
 * ServerClient pairs a TcpClient with a name that starts as "Default".
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

public class NewBehaviourScript : MonoBehaviour
{
    public List<ServerClient> Clients;
    public List<ServerClient> disconnectList;
    private TcpListener Server;
    private bool serverStarted;

    public void ServerCreate()
    {
        Clients = new List<ServerClient>();
        disconnectList = new List<ServerClient>();

        try
        {
            int port = 8080;
            Server = new TcpListener(IPAddress.Any, port);
            // Start throws if the port is already in use; the exception is written out and
            // rethrown.
            Server.Start();
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }
    }
}

public class ServerClient
{
    public TcpClient Client;
    public string Name;

    public ServerClient(TcpClient client)
    {
        Name = "Default";
        Client = client;
    }
}
