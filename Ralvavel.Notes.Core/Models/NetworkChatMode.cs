/*
 * Three modes for network chat: server, client or ad hoc.
 */
namespace Ralvavel.Notes.Core.Models;

public enum NetworkChatMode
{
    Server,
    Client,
    Adhoc
}
