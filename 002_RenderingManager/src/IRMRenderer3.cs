/*
 * Extends the renderer contract with mouse-wheel input at a pixel position, a mode switch by
 * index, and export of quad PTZ values into a ref string.
 */
using Trinity.Common.Types;
using Trinity.Common.Types.ErrorTypes;
using Trinity.Runtime.Rendering;
using Trinity.Runtime.Rendering.Types;
using Trinity.Runtime.Types;

namespace Trinity.Services.RenderingManager
{
    public interface IRMRenderer3 : IRMRenderer, IRMRenderer2
    {
        #region Common Renderer  Interface APIs
        TRESULT GetMouseWheel(int MouseX, int MouseY);
        TRESULT ChangeImmervisionMode(int modeIndex);
        TRESULT SaveQuadPTZValues(ref string strQuadPTZvalues);
        #endregion


    }
}
