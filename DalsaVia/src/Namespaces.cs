// Namespaces that the app's files import and that hold nothing they use. A namespace without
// types exists only in the compilation that declares it, so they are declared here.
namespace AIT2.Poco.DataMatrix
{
}

namespace AIT2.Poco.Enum
{
}

namespace AIT2.Poco.Enum.Text
{
}

namespace AIT2.Poco.Light.Security
{
}

namespace AIT2.Poco.Permanente_Inventur
{
}

namespace AIT2Contract
{
}

namespace AIT2.Container.Light
{
}

namespace BDS.Logging
{
}

namespace BDS.Logging.Context
{
}

namespace DalsaVia.Builds
{
}

namespace DalsaVia.ContractResources.Lang
{
}

namespace DalsaVia.Controls
{
}

namespace DalsaVia.Extensions
{
}

namespace DalsaVia.Helper.Utilities
{
}

namespace DalsaVia.Helpers
{
}

namespace DalsaVia.IO.Share
{
}

namespace DalsaVia.Interface.Services
{
}

namespace DalsaVia.Logging
{
}

namespace DalsaVia.Login.Helper
{
}

namespace DalsaVia.Models
{
}

namespace DalsaVia.Models.ServiceModels
{
}

namespace DalsaVia.Persistence.Entities
{
}

namespace DalsaVia.Persistence.Entities.Sichtkontrolle
{
}

namespace DalsaVia.Printer.Helpers.Module
{
}

namespace DalsaVia.Properties
{
}

namespace DalsaVia.Resources.Controls.Buttons
{
}

namespace DalsaVia.Resources.Fonts
{
}

namespace DalsaVia.Resources.Lang
{
}

namespace DalsaVia.Resources.Messages
{
}

namespace DalsaVia.Resources.Strings
{
}

namespace DalsaVia.Serialization
{
}

namespace DalsaVia.Services.Api
{
}

namespace DalsaVia.Services.CallParameter
{
}

namespace DalsaVia.Settings
{
}

namespace DalsaVia.ViewModels.Filters
{
}

namespace DalsaVia.ViewModels.Resign
{
}

namespace DalsaVia.Views.Abstractions
{
}

namespace SellaNia.Base
{
}

namespace VelviTix.Contract.Requests
{
}

namespace VelviTix.Poco.Action
{
}

namespace VelviTix.Poco.Basis
{
}

namespace VelviTix.Serialization
{
}
