// The library's files import this namespace but use nothing in it.
namespace Agilent.B1500.DataModels.ServiceInterface
{
}
