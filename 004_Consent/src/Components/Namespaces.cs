// Namespaces that the pages import (StudentPage: ConsentModule.Components; OptionsChange.razor:
// ConsentModule.Controls.Forms). No type of theirs is used; they are declared so that the usings resolve.
namespace ConsentModule.Components
{
}

namespace ConsentModule.Controls.Forms
{
}
