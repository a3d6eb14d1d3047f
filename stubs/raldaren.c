/*
 * Stand-in for the industrial PC's device and its native driver library "Raldaren"; the real
 * device and driver are not on these machines. It lets the tools' own code run: every value it
 * answers comes from a device file, a plain text file named by RALDAREN_DEVICE, one value a line,
 * '#' starting a comment:
 *
 *     <key> <type> <value>
 *
 * Types: i 32-bit integer, h 16-bit, c 8-bit, f float, s string (the rest of the line), x bytes in
 * hex, e the device answers this value with error <value>. A key is the function's name less
 * "Raldaren" and Get/Set/Is/Are, then each numeric argument in call order, joined with dots. While
 * panel n is selected, "P<n>.<key>" is looked at before "<key>". A set is written back to the file
 * at once. Errors reach the caller through errno: 2 with no device file, 50 for a missing key.
 * A download stores its bytes as type x also where the key holds an e value.
 *
 * Build: gcc -shared -fPIC -o stubs/libRaldaren.so stubs/raldaren.c
 */
#include <errno.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MISSING 50

typedef int (*TransferCallback)(int percent, void *lParam);

static char **lines;
static int count;
static int panel = -1;

static int fail(int code)
{
    errno = code;
    return 0;
}

/* Reads the device file into lines; 0 when there is none. */
static int load(void)
{
    const char *path = getenv("RALDAREN_DEVICE");
    char *line = NULL;
    size_t size = 0;
    ssize_t n;
    FILE *f;

    while (count > 0)
        free(lines[--count]);
    if (path == NULL || (f = fopen(path, "r")) == NULL)
        return 0;
    while ((n = getline(&line, &size, f)) >= 0) {
        line[strcspn(line, "\r\n")] = '\0';
        lines = realloc(lines, (count + 1) * sizeof *lines);
        lines[count++] = strdup(line);
    }
    free(line);
    fclose(f);
    return 1;
}

static int save(void)
{
    FILE *f = fopen(getenv("RALDAREN_DEVICE"), "w");
    int i;

    if (f == NULL)
        return 0;
    for (i = 0; i < count; i++)
        fprintf(f, "%s\n", lines[i]);
    return fclose(f) == 0;
}

/* The line holding key, or -1; with prefix set, the line whose key only begins with it. */
static int find(const char *key, int prefix)
{
    size_t length = strlen(key);
    int i;

    for (i = 0; i < count; i++) {
        const char *p = lines[i] + strspn(lines[i], " \t");
        size_t n = strcspn(p, " \t");

        if (*p != '#' && (prefix ? n > length : n == length) && strncmp(p, key, length) == 0)
            return i;
    }
    return -1;
}

/* Finds the entry of a key: its line, the place of its type letter and its value. Returns the
 * error the device answers with, 0 for none. */
static int lookup(const char *key, int *at, char **type, const char **value)
{
    char full[256];
    char *p;

    if (!load())
        return ENOENT;
    *at = -1;
    if (panel >= 0) {
        snprintf(full, sizeof full, "P%d.%s", panel, key);
        *at = find(full, 0);
    }
    if (*at < 0)
        *at = find(key, 0);
    if (*at < 0)
        return MISSING;
    p = lines[*at] + strspn(lines[*at], " \t");
    p += strcspn(p, " \t");
    *type = p + strspn(p, " \t");
    *value = **type ? *type + 1 + strspn(*type + 1, " \t") : *type;
    return **type == 'e' ? atoi(*value) : 0;
}

/* Parses hex bytes into out, zero-filling it to size; returns how many were read. */
static size_t hex(const char *value, unsigned char *out, size_t size)
{
    size_t n = 0;
    unsigned int byte;
    int used;

    memset(out, 0, size);
    while (n < size && sscanf(value, " %2x%n", &byte, &used) == 1) {
        out[n++] = (unsigned char)byte;
        value += used;
    }
    return n;
}

/* Writes the value of key at out in the type the device file gives it; size bounds x bytes. */
static int get(const char *key, void *out, size_t size)
{
    char *type;
    const char *value;
    int at, error = lookup(key, &at, &type, &value);

    if (error)
        return fail(error);
    switch (*type) {
    case 'i': *(int32_t *)out = (int32_t)strtoll(value, NULL, 0); break;
    case 'h': *(int16_t *)out = (int16_t)strtoll(value, NULL, 0); break;
    case 'c': *(int8_t *)out = (int8_t)strtoll(value, NULL, 0); break;
    case 'f': *(float *)out = strtof(value, NULL); break;
    case 's': *(char **)out = strdup(value); break;
    case 'x': hex(value, out, size); break;
    default: return fail(EINVAL);
    }
    return 1;
}

/* Replaces the value of key, keeping its type, and writes the device file back. */
static int set(const char *key, const char *text)
{
    char *type, *line;
    const char *value;
    int at, error = lookup(key, &at, &type, &value);

    if (error)
        return fail(error);
    line = malloc(strlen(lines[at]) + strlen(text) + 3);
    sprintf(line, "%.*s %s", (int)(type - lines[at] + 1), lines[at], text);
    free(lines[at]);
    lines[at] = line;
    return save() ? 1 : fail(errno);
}

static int set_number(const char *key, long long number)
{
    char text[32];

    snprintf(text, sizeof text, "%lld", number);
    return set(key, text);
}

static int set_bytes(const char *key, const unsigned char *bytes, size_t n)
{
    char *text = malloc(n * 3 + 1);
    size_t i;
    int result;

    text[0] = '\0';
    for (i = 0; i < n; i++)
        sprintf(text + i * 3, i + 1 < n ? "%02X " : "%02X", bytes[i]);
    result = set(key, text);
    free(text);
    return result;
}

/* Formats a key from its name and numeric arguments. */
static const char *key(const char *format, ...)
{
    static char text[128];
    va_list args;

    va_start(args, format);
    vsnprintf(text, sizeof text, format, args);
    va_end(args);
    return text;
}

int RaldarenSelectPanel(unsigned char n)
{
    if (!load())
        return fail(ENOENT);
    if (find(key("P%d.", n), 1) < 0)
        return fail(MISSING);
    panel = n;
    return 1;
}

int RaldarenGetHardwareValue(int id, void *value) { return get(key("HardwareValue.%d", id), value, 0); }
int RaldarenSetHardwareValue(int id, int value) { return set_number(key("HardwareValue.%d", id), value); }

int RaldarenGetModuleHardwareValue(int id, int module, unsigned char index, void *value)
{
    return get(key("ModuleHardwareValue.%d.%d.%d", id, module, index), value, 0);
}

int RaldarenSetModuleHardwareValue(int id, int module, unsigned char index, int value)
{
    return set_number(key("ModuleHardwareValue.%d.%d.%d", id, module, index), value);
}

int RaldarenShutdownUps(int delay) { return set_number("ShutdownUps", delay); }
int RaldarenGetPanelLockTime(void *time) { return get("PanelLockTime", time, 0); }
int RaldarenSetPanelLockTime(int time) { return set_number("PanelLockTime", time); }
int RaldarenIsPanelLocked(void *locked) { return get("PanelLocked", locked, 0); }
int RaldarenLockPanel(int locked, int mode) { return set_number("PanelLocked", locked); }
int RaldarenAreKeysEnabled(void *enabled) { return get("KeysEnabled", enabled, 0); }
int RaldarenGetFirmwareValue(int id, char **value) { return get(key("FirmwareValue.%d", id), value, 0); }

int RaldarenGetModuleFirmwareValue(int id, int module, unsigned char index, char **value)
{
    return get(key("ModuleFirmwareValue.%d.%d.%d", id, module, index), value, 0);
}

int RaldarenGetPanelModuleFirmwareValue(int id, unsigned char panel, int module, unsigned char index, char **value)
{
    return get(key("PanelModuleFirmwareValue.%d.%d.%d.%d", id, panel, module, index), value, 0);
}

int RaldarenGetDisplayBrightness(void *brightness) { return get("DisplayBrightness", brightness, 0); }
int RaldarenSetDisplayBrightness(unsigned char brightness) { return set_number("DisplayBrightness", brightness); }

int RaldarenGetDisplayEqualizer(void *autoMode, void *value)
{
    return get("DisplayEqualizer.0", autoMode, 0) && get("DisplayEqualizer.1", value, 0);
}

int RaldarenSetDisplayEqualizer(int autoMode, unsigned char value)
{
    return set_number("DisplayEqualizer.0", autoMode) && set_number("DisplayEqualizer.1", value);
}

int RaldarenGetFanValue(int id, void *value) { return get(key("FanValue.%d", id), value, 0); }

int RaldarenGetModuleFanValue(int id, int module, unsigned char fan, void *value)
{
    return get(key("ModuleFanValue.%d.%d.%d", id, module, fan), value, 0);
}

int RaldarenGetKeyCount(void *n) { return get("KeyCount", n, 0); }
int RaldarenGetKeyCfgValue(int id, void *value) { return get(key("KeyCfgValue.%d", id), value, 0); }
int RaldarenGetKeyLayer(void *layer) { return get("KeyLayer", layer, 0); }
int RaldarenSetKeyLayer(unsigned char layer) { return set_number("KeyLayer", layer); }
int RaldarenGetKeyLayerMode(void *mode) { return get("KeyLayerMode", mode, 0); }
int RaldarenGetKeySwitches(void *switches) { return get("KeySwitches", switches, 0); }
int RaldarenGetKeyMatrix(unsigned char *matrix) { return get("KeyMatrix", matrix, 16); }

int RaldarenGetKey(unsigned char k, int *pressed)
{
    unsigned char matrix[32];

    if (!get("KeyMatrix", matrix, sizeof matrix))
        return 0;
    *pressed = (matrix[k / 8] >> (k % 8)) & 1;
    return 1;
}

int RaldarenGetLedCount(void *n) { return get("LedCount", n, 0); }
int RaldarenGetLedMatrix(unsigned char layer, unsigned char *matrix) { return get(key("LedMatrix.%d", layer), matrix, 32); }
int RaldarenSetLedMatrix(unsigned char layer, const unsigned char *matrix) { return set_bytes(key("LedMatrix.%d", layer), matrix, 32); }
int RaldarenGetFactoryValue(int id, void *value) { return get(key("FactoryValue.%d", id), value, 0); }

int RaldarenGetModuleFactoryValue(int id, int module, unsigned char index, void *value)
{
    return get(key("ModuleFactoryValue.%d.%d.%d", id, module, index), value, 0);
}

int RaldarenGetPanelModuleFactoryValue(int id, unsigned char panel, int module, unsigned char index, void *value)
{
    return get(key("PanelModuleFactoryValue.%d.%d.%d.%d", id, panel, module, index), value, 0);
}

int RaldarenGetModuleName(int module, char **name) { return get(key("ModuleName.%d", module), name, 0); }

int RaldarenGetPanelModuleName(unsigned char panel, int module, char **name)
{
    return get(key("PanelModuleName.%d.%d", panel, module), name, 0);
}

int RaldarenGetModuleStatisticsValue(int id, int module, unsigned char index, void *value)
{
    return get(key("ModuleStatisticsValue.%d.%d.%d", id, module, index), value, 0);
}

int RaldarenGetPanelModuleStatisticsValue(int id, unsigned char panel, int module, unsigned char index, void *value)
{
    return get(key("PanelModuleStatisticsValue.%d.%d.%d.%d", id, panel, module, index), value, 0);
}

int RaldarenGetStatisticsValue(int id, void *value) { return get(key("StatisticsValue.%d", id), value, 0); }
int RaldarenGetTemperature(int id, void *value) { return get(key("Temperature.%d", id), value, 0); }

int RaldarenGetModuleTemperatureValue(int id, int module, unsigned char sensor, void *value)
{
    return get(key("ModuleTemperatureValue.%d.%d.%d", id, module, sensor), value, 0);
}

int RaldarenGetPanelModuleTemperatureValue(int id, unsigned char panel, int module, unsigned char sensor, void *value)
{
    return get(key("PanelModuleTemperatureValue.%d.%d.%d.%d", id, panel, module, sensor), value, 0);
}

/* Writes the bytes the device holds for type to file. */
int RaldarenUploadFile(const char *file, int type, TransferCallback callback, void *lParam)
{
    char *kind;
    const char *value;
    unsigned char *bytes;
    size_t n;
    int at, error = lookup(key("File.%d", type), &at, &kind, &value);
    FILE *f;

    if (error)
        return fail(error);
    if ((f = fopen(file, "wb")) == NULL)
        return fail(errno);
    bytes = malloc(strlen(value) / 2 + 1);
    n = hex(value, bytes, strlen(value) / 2 + 1);
    fwrite(bytes, 1, n, f);
    free(bytes);
    if (fclose(f) != 0)
        return fail(errno);
    callback(100, lParam);
    return 1;
}

/* Stores the bytes of file in the device as type, as x bytes also where it held an e value. */
int RaldarenDownloadFile(const char *file, int type, TransferCallback callback, void *lParam)
{
    unsigned char bytes[4096];
    char *kind;
    const char *value;
    size_t n;
    int at, error;
    FILE *f = fopen(file, "rb");

    if (f == NULL)
        return fail(errno);
    n = fread(bytes, 1, sizeof bytes, f);
    fclose(f);
    error = lookup(key("File.%d", type), &at, &kind, &value);
    if (error && error != ENOENT && error != MISSING) {
        *kind = 'x';
        save();
    }
    if (!set_bytes(key("File.%d", type), bytes, n))
        return 0;
    callback(100, lParam);
    return 1;
}

int RaldarenGetUserSerialId(void *id) { return get("UserSerialId", id, 0); }
int RaldarenSetUserSerialId(int id) { return set_number("UserSerialId", id); }
int RaldarenGetVoltage(int id, void *value) { return get(key("Voltage.%d", id), value, 0); }
int RaldarenGetWatchdogValue(int id, void *value) { return get(key("WatchdogValue.%d", id), value, 0); }
int RaldarenSetWatchdogValue(int id, int value) { return set_number(key("WatchdogValue.%d", id), value); }

int RaldarenToggleWatchdog(void)
{
    int32_t toggles;

    return get("ToggleWatchdog", &toggles, 0) && set_number("ToggleWatchdog", toggles + 1LL);
}
