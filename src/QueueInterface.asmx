<%@ WebService Language="C#" Class="QueueInterface" %>
