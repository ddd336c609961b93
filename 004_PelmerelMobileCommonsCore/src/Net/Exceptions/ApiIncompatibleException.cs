/*
 * Records which way the app and the server API disagree and builds the message from the lowercased
 * enum name, for example "App is upwards incompatible to server API".
 */
namespace Pelmerel.Mobile.Commons.Core.Net.Exceptions {
    public class ApiIncompatibleException: WebServiceException {

        public enum Direction { Upwards, Downwards }

        public Direction AppIncompatibilityDirection { get; private set; }

        public ApiIncompatibleException(Direction direction): base("App is " + direction.ToString().ToLower() + " incompatible to server API") {
            AppIncompatibilityDirection = direction;
        }    
    }
}
