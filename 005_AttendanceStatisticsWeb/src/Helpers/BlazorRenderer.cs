/*
 * Renders a component to an HTML string through the injected HtmlRenderer, outside any interactive
 * UI.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace AttendanceStatistics.Web.Helpers
{
    internal class BlazorRenderer
    {
        private readonly HtmlRenderer _htmlRenderer;

        public BlazorRenderer(HtmlRenderer htmlRenderer)
        {
            _htmlRenderer = htmlRenderer;
        }

        public Task<string> RenderComponent<T>() where T : IComponent
            => RenderComponent<T>(ParameterView.Empty);

        /// <summary>
        /// The dictionary keys must match the component's parameter names.
        /// </summary>
        public Task<string> RenderComponent<T>(Dictionary<string,object> dictionary) where T : IComponent
          => RenderComponent<T>(ParameterView.FromDictionary(dictionary));
        
        /// <summary>
        /// HtmlRenderer must be used on its dispatcher, so both the render and the HTML read run
        /// inside the dispatched call.
        /// </summary>
        private Task<string> RenderComponent<T>(ParameterView parameters) where T : IComponent
        {
            return _htmlRenderer.Dispatcher.InvokeAsync(async () => 
            {
                var render =  await _htmlRenderer.RenderComponentAsync<T>(parameters);
                return render.ToHtmlString();
            });
        }
    }
}
