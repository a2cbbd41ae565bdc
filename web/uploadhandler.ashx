<%@ WebHandler Language="C#" Class="ImageStoreNET.Classes.Handlers.UploadHandler" %>
