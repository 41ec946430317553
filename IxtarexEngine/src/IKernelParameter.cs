/*
 * A material parameter that can also supply its PS3Sampler through GetSampler.
 */
namespace Ixtarex.Engine
{
    public interface IKernelParameter : IMaterialParameter
    {
        PS3Sampler GetSampler();
    }
}
