/*
 * Stand-in for Windows' winmm.dll: the wave device calls that WaveDevicesLib makes. Built also
 * under the name msvcrt.dll, where malloc and free are this machine's C library's.
 *
 * The devices are the machine's ALSA PCM devices as listed in /proc/asound/pcm, or in the file
 * named by WINMM_DEVICES, one a line: "00-01: name : name : playback 1 : capture 1". Capture
 * devices are wave-in devices and playback devices wave-out devices, in the file's order.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MMSYSERR_NOERROR 0
#define MMSYSERR_BADDEVICEID 2
#define MMSYSERR_NOTSUPPORTED 8
#define MMSYSERR_INVALPARAM 11
#define DRV_QUERYFUNCTIONINSTANCEID 2065
#define DRV_QUERYFUNCTIONINSTANCEIDSIZE 2066
#define MAXPNAMELEN 32
#define DRIVER_VERSION 0x0501   /* 5.1: major in the high byte, minor in the low byte */
#define CHANNELS 2
#define FORMATS 0xCCCC          /* 16-bit mono and stereo at 11.025, 22.05, 44.1 and 48 kHz */
#define SUPPORT 0x2C            /* WAVECAPS_VOLUME | WAVECAPS_LRVOLUME | WAVECAPS_SAMPLEACCURATE */

typedef uint16_t WCHAR;

#pragma pack(push, 1)
typedef struct {
    uint16_t wMid, wPid;
    uint32_t vDriverVersion;
    WCHAR szPname[MAXPNAMELEN];
    uint32_t dwFormats;
    uint16_t wChannels, wReserved1;
} WAVEINCAPSW;

typedef struct {
    WAVEINCAPSW in;
    uint32_t dwSupport;
} WAVEOUTCAPSW;
#pragma pack(pop)

typedef struct {
    int card, device;
    char name[MAXPNAMELEN];
} Device;

/* Reads the devices of a kind ("capture" or "playback"); fills the one at index, if any, and
   returns how many there are. */
static int devices(const char *kind, intptr_t index, Device *found)
{
    const char *path = getenv("WINMM_DEVICES");
    FILE *file = fopen(path && *path ? path : "/proc/asound/pcm", "r");
    char line[512], field[16];
    int count = 0;
    if (!file)
        return 0;
    snprintf(field, sizeof field, ": %s", kind);
    while (fgets(line, sizeof line, file)) {
        int card, device, at = 0;
        if (sscanf(line, "%d-%d: %n", &card, &device, &at) < 2 || at == 0 || !strstr(line + at, field))
            continue;
        if (count++ == index && found) {
            size_t length = strcspn(line + at, ":\n");
            while (length > 0 && line[at + length - 1] == ' ')
                length--;
            if (length >= MAXPNAMELEN)
                length = MAXPNAMELEN - 1;
            found->card = card;
            found->device = device;
            memcpy(found->name, line + at, length);
            found->name[length] = 0;
        }
    }
    fclose(file);
    return count;
}

static int find(const char *kind, intptr_t index, Device *found)
{
    return index >= 0 && index < devices(kind, index, found);
}

static void caps(const Device *device, WAVEINCAPSW *caps)
{
    memset(caps, 0, sizeof *caps);
    caps->wMid = (uint16_t)device->card;
    caps->wPid = (uint16_t)device->device;
    caps->vDriverVersion = DRIVER_VERSION;
    for (int i = 0; device->name[i]; i++)
        caps->szPname[i] = (unsigned char)device->name[i] < 0x80 ? (WCHAR)device->name[i] : '?';
    caps->dwFormats = FORMATS;
    caps->wChannels = CHANNELS;
}

/* The endpoint id, "hw:C,D", as the size of its UTF-16 text with the null, or as the text. */
static uint32_t message(const char *kind, intptr_t index, uint32_t msg, uintptr_t dw1, uintptr_t dw2)
{
    Device device;
    char id[32];
    size_t size;
    if (!find(kind, index, &device))
        return MMSYSERR_BADDEVICEID;
    snprintf(id, sizeof id, "hw:%d,%d", device.card, device.device);
    size = (strlen(id) + 1) * sizeof(WCHAR);
    switch (msg) {
    case DRV_QUERYFUNCTIONINSTANCEIDSIZE:
        if (!dw1)
            return MMSYSERR_INVALPARAM;
        *(uint32_t *)dw1 = (uint32_t)size;
        return MMSYSERR_NOERROR;
    case DRV_QUERYFUNCTIONINSTANCEID:
        if (!dw1 || dw2 < size)
            return MMSYSERR_INVALPARAM;
        for (size_t i = 0; i < size / sizeof(WCHAR); i++)
            ((WCHAR *)dw1)[i] = (WCHAR)id[i];
        return MMSYSERR_NOERROR;
    default:
        return MMSYSERR_NOTSUPPORTED;
    }
}

uint32_t waveInGetNumDevs(void)
{
    return (uint32_t)devices("capture", -1, NULL);
}

uint32_t waveOutGetNumDevs(void)
{
    return (uint32_t)devices("playback", -1, NULL);
}

uint32_t waveInGetDevCapsW(uint32_t id, WAVEINCAPSW *result, uint32_t size)
{
    Device device;
    WAVEINCAPSW found;
    if (!result)
        return MMSYSERR_INVALPARAM;
    if (!find("capture", (int32_t)id, &device))
        return MMSYSERR_BADDEVICEID;
    caps(&device, &found);
    memcpy(result, &found, size < sizeof found ? size : sizeof found);
    return MMSYSERR_NOERROR;
}

uint32_t waveOutGetDevCapsW(uint32_t id, WAVEOUTCAPSW *result, uint32_t size)
{
    Device device;
    WAVEOUTCAPSW found;
    if (!result)
        return MMSYSERR_INVALPARAM;
    if (!find("playback", (int32_t)id, &device))
        return MMSYSERR_BADDEVICEID;
    caps(&device, &found.in);
    found.dwSupport = SUPPORT;
    memcpy(result, &found, size < sizeof found ? size : sizeof found);
    return MMSYSERR_NOERROR;
}

uint32_t waveInMessage(uintptr_t device, uint32_t msg, uintptr_t dw1, uintptr_t dw2)
{
    return message("capture", (intptr_t)device, msg, dw1, dw2);
}

uint32_t waveOutMessage(uintptr_t device, uint32_t msg, uintptr_t dw1, uintptr_t dw2)
{
    return message("playback", (intptr_t)device, msg, dw1, dw2);
}
