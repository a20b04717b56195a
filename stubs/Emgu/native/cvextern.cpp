// Stands in for Emgu CV's native libcvextern: plain C calls over raw pixel buffers, handing on to OpenCV.
// Every buffer is rows of width * channels bytes, step bytes apart. A call returns -1 when OpenCV throws
// (cve_lastError then tells why), since a C++ exception must not cross into .NET.
#include <opencv2/core.hpp>
#include <opencv2/imgproc.hpp>
#include <opencv2/imgcodecs.hpp>
#include <string>
#include <vector>

static thread_local std::string lastError;

template <typename Work>
static int guard(Work work)
{
    try
    {
        return work();
    }
    catch (const std::exception& e)
    {
        lastError = e.what();
        return -1;
    }
}

static cv::Mat wrap(const unsigned char* data, int width, int height, int step, int channels)
{
    return cv::Mat(height, width, CV_8UC(channels), const_cast<unsigned char*>(data), step);
}

extern "C"
{
    const char* cve_lastError()
    {
        return lastError.c_str();
    }

    // Converts between 1 (gray), 3 (BGR) and 4 (BGRA) channels; equal counts copy.
    int cve_convert(const unsigned char* src, int width, int height, int srcStep, int srcChannels,
                    unsigned char* dst, int dstStep, int dstChannels)
    {
        return guard([&]
        {
            cv::Mat from = wrap(src, width, height, srcStep, srcChannels);
            cv::Mat to = wrap(dst, width, height, dstStep, dstChannels);
            if (srcChannels == dstChannels)
            {
                from.copyTo(to);
                return 0;
            }
            int code;
            if (srcChannels == 1) code = dstChannels == 3 ? cv::COLOR_GRAY2BGR : cv::COLOR_GRAY2BGRA;
            else if (srcChannels == 3) code = dstChannels == 1 ? cv::COLOR_BGR2GRAY : cv::COLOR_BGR2BGRA;
            else code = dstChannels == 1 ? cv::COLOR_BGRA2GRAY : cv::COLOR_BGRA2BGR;
            cv::cvtColor(from, to, code);
            return 0;
        });
    }

    int cve_gaussianBlur(const unsigned char* src, int width, int height, int step, int channels,
                         unsigned char* dst, int kernelSize)
    {
        return guard([&]
        {
            cv::Mat to = wrap(dst, width, height, width * channels, channels);
            cv::GaussianBlur(wrap(src, width, height, step, channels), to, cv::Size(kernelSize, kernelSize), 0);
            return 0;
        });
    }

    // up = 0 runs pyrDown, otherwise pyrUp, into a dst of dstWidth x dstHeight.
    int cve_pyramid(const unsigned char* src, int width, int height, int step, int channels,
                    unsigned char* dst, int dstWidth, int dstHeight, int up)
    {
        return guard([&]
        {
            cv::Mat from = wrap(src, width, height, step, channels);
            cv::Mat to = wrap(dst, dstWidth, dstHeight, dstWidth * channels, channels);
            if (up)
                cv::pyrUp(from, to, to.size());
            else
                cv::pyrDown(from, to, to.size());
            return 0;
        });
    }

    int cve_resize(const unsigned char* src, int width, int height, int step, int channels,
                   unsigned char* dst, int dstWidth, int dstHeight, int interpolation)
    {
        return guard([&]
        {
            cv::Mat to = wrap(dst, dstWidth, dstHeight, dstWidth * channels, channels);
            cv::resize(wrap(src, width, height, step, channels), to, to.size(), 0, 0, interpolation);
            return 0;
        });
    }

    // Searches one channel; writes up to capacity circles as (x, y, radius) and returns how many were found.
    int cve_houghCircles(const unsigned char* src, int width, int height, int step, int channels, int channel,
                         double dp, double minDist, double cannyThreshold, double accumulatorThreshold,
                         int minRadius, int maxRadius, float* circles, int capacity)
    {
        return guard([&]
        {
            std::vector<cv::Vec3f> found;
            cv::Mat plane;
            cv::extractChannel(wrap(src, width, height, step, channels), plane, channel);
            cv::HoughCircles(plane, found, cv::HOUGH_GRADIENT, dp, minDist,
                             cannyThreshold, accumulatorThreshold, minRadius, maxRadius);
            for (size_t i = 0; i < found.size() && (int)i < capacity; i++)
                for (int k = 0; k < 3; k++)
                    circles[i * 3 + k] = found[i][k];
            return (int)found.size();
        });
    }

    int cve_circle(unsigned char* img, int width, int height, int step, int channels,
                   int x, int y, int radius, double v0, double v1, double v2, double v3,
                   int thickness, int lineType, int shift)
    {
        return guard([&]
        {
            cv::Mat target = wrap(img, width, height, step, channels);
            cv::circle(target, cv::Point(x, y), radius, cv::Scalar(v0, v1, v2, v3), thickness, lineType, shift);
            return 0;
        });
    }

    // Returns 1 when written, 0 when OpenCV could not write the file.
    int cve_imwrite(const char* path, const unsigned char* src, int width, int height, int step, int channels)
    {
        return guard([&]
        {
            return cv::imwrite(path, wrap(src, width, height, step, channels)) ? 1 : 0;
        });
    }
}
