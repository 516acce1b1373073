/*
 * Callback signatures: a no-argument load notice, a parsed JSON message, and an AppException.
 */
using AlbeMex.Models;
using Newtonsoft.Json.Linq;

namespace AlbeMex.Domain;

public delegate void LoadedDelegate();
public delegate void MessageResultDelegate(JObject jsonMessage);
public delegate void SpeechErrorDelegate(AppException appException);
