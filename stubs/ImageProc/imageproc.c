/* Stands in for the USB camera and its capture library libImageProc.so: serves 640 x 480 frames
   from the binary PPM (P6) named by IMAGEPROC_PICTURE; with none set, no camera is attached. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

#define WIDTH 640
#define HEIGHT 480

static int opened, inited, capturing;
static uint32_t *frame;

/* Skips whitespace and # comments, then reads one header number; -1 if there is none. */
static int header_number(FILE *f)
{
    int c, n;
    while ((c = fgetc(f)) != EOF)
    {
        if (c == '#')
            while ((c = fgetc(f)) != EOF && c != '\n')
                ;
        else if (c != ' ' && c != '\t' && c != '\r' && c != '\n')
            break;
    }
    ungetc(c, f);
    return fscanf(f, "%d", &n) == 1 ? n : -1;
}

/* Reads the picture, scaled to 640 x 480 by nearest pixel, into out as 0xAARRGGBB (out may be NULL
   to check it only). Returns 0, or -1 when the picture is missing or not a binary PPM. */
static int load_picture(uint32_t *out)
{
    const char *path = getenv("IMAGEPROC_PICTURE");
    FILE *f = path && *path ? fopen(path, "rb") : NULL;
    int w, h, max, ok = 0;
    unsigned char *rgb = NULL;
    if (!f)
        return -1;
    if (fgetc(f) == 'P' && fgetc(f) == '6' && (w = header_number(f)) > 0 && (h = header_number(f)) > 0
        && (max = header_number(f)) > 0 && max < 256 && fgetc(f) != EOF
        && (rgb = malloc((size_t)w * h * 3)) && fread(rgb, 3, (size_t)w * h, f) == (size_t)w * h)
    {
        ok = 1;
        for (int y = 0; out && y < HEIGHT; y++)
            for (int x = 0; x < WIDTH; x++)
            {
                const unsigned char *p = rgb + ((size_t)(y * h / HEIGHT) * w + x * w / WIDTH) * 3;
                out[y * WIDTH + x] = 0xFF000000u | (uint32_t)(p[0] * 255 / max) << 16
                    | (uint32_t)(p[1] * 255 / max) << 8 | (uint32_t)(p[2] * 255 / max);
            }
    }
    free(rgb);
    fclose(f);
    return ok ? 0 : -1;
}

/* The one camera is video device 0, present when the picture can be read. */
int opendevice(int i)
{
    if (i != 0 || load_picture(NULL) != 0)
        return -1;
    opened = 1;
    return 0;
}

int initdevice(void)
{
    inited = opened;
    return inited ? 0 : -1;
}

int startcapturing(void)
{
    capturing = inited;
    return capturing ? 0 : -1;
}

int allocate(void)
{
    if (!frame)
        frame = calloc(WIDTH * HEIGHT, sizeof *frame);
    return frame ? 0 : -1;
}

/* Takes one frame from the picture file as it is now; on failure the last frame stays. */
int readframeonce(void)
{
    if (!capturing || !frame)
        return -1;
    return load_picture(frame);
}

uint32_t getBuffVal(int i)
{
    return frame && i >= 0 && i < WIDTH * HEIGHT ? frame[i] : 0;
}

int deallocate(void)
{
    free(frame);
    frame = NULL;
    return 0;
}

int stopcapturing(void)
{
    capturing = 0;
    return 0;
}

int uninitdevice(void)
{
    inited = capturing = 0;
    return 0;
}

int closedevice(void)
{
    opened = inited = capturing = 0;
    return 0;
}
