/*
 * Wraps a WCF channel to the used-images service and attaches an encrypted identity header to
 * outgoing calls. The constructor builds the channel, opens an operation context scope on it and
 * adds the header. Calls made through Client on the same thread therefore carry the header until
 * Dispose. Dispose ends the scope first, then closes or aborts the channel.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace ImageVault.Services
{
    /// <summary>
    /// IUsedImagesService wcf proxy.
    /// </summary>
    public class UsedImageServiceClientProxy : IDisposable
    {
        private IServiceChannel _channel = null;
        private OperationContextScope _operationContextScope;

        public IUsedImagesService Client;

        /// <summary>
        /// Constructs a proxy for the IUsedImagesService.
        /// </summary>
        /// <param name="url">Endpoint url</param>
        /// <param name="cryptoUtil">For encrypting user credentials</param>
        public UsedImageServiceClientProxy(string url, CryptoUtil cryptoUtil, string username, string password)
        {
            var wsHttpBinding = new WSHttpBinding(SecurityMode.None);
            var endpointAddress = new EndpointAddress(url);

            Client = ChannelFactory<IUsedImagesService>.CreateChannel(wsHttpBinding, endpointAddress);

            // The channel is cast to IServiceChannel to get its state, Close and Abort; the
            // exception is thrown if that cast fails.
            _channel = Client as IServiceChannel;
            if (_channel == null)
            {
                throw new ApplicationException("Cannot create channel");
            }

            // The scope makes this channel's context current for this thread, so the header added
            // below belongs to it.
            _operationContextScope = new OperationContextScope(_channel);
            var authHeader = MessageHeader.CreateHeader("Identity", "http://ImageVault.example",
                                                        cryptoUtil.EncryptIdentity(username, password));
            OperationContext.Current.OutgoingMessageHeaders.Add(authHeader);
        }

        public void Dispose()
        {
            if (_operationContextScope != null)
            {
                _operationContextScope.Dispose();
                _operationContextScope = null;
            }

            if (_channel != null)
            {
                try
                {
                    // Close throws on a faulted channel, so a faulted channel is aborted instead;
                    // if Close itself fails, the channel is also aborted.
                    if (_channel.State == CommunicationState.Faulted)
                        _channel.Abort();
                    else
                        _channel.Close();
                }
                catch (CommunicationException)
                {
                    _channel.Abort();
                }
                catch (TimeoutException)
                {
                    _channel.Abort();
                }
                _channel = null;
            }
        }
    }
}
