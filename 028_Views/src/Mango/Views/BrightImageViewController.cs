using Mango.Serialization;

namespace Mango.Views {
}
