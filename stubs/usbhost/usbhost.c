/*
 * Stand-in for Windows' USB stack (setupapi.dll, user32.dll, kernel32.dll), for one attached
 * printer whose bootloader speaks DFU (hprtio.dll, the printer maker's port library), and for
 * ST's DfuSe libraries (STDFUFiles.dll, STDFUPRT.dll). Only the functions the project imports.
 * One file, installed under every one of those names as a link, so all share one state.
 * The device starts attached as the printer; its flash is kept in the file that USBHOST_FLASH
 * names (default: usbhost-flash.bin in the working folder).
 */
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

static const GUID GUID_PRINTER = { 0x28D78FAD, 0x5A12, 0x11D1, { 0xAE, 0x5B, 0x00, 0x00, 0xF8, 0x03, 0xA8, 0xC2 } };
static const GUID GUID_DFU = { 0x3FE809AB, 0xFB91, 0x4CB5, { 0xA6, 0x43, 0x69, 0x67, 0x0D, 0x52, 0x36, 0x6E } };

#define NOERROR 0x12340000u
#define ERROR_FILE (NOERROR + 1)
#define ERROR_FORMAT (NOERROR + 2)
#define ERROR_CRC (NOERROR + 3)
#define ERROR_HANDLE (NOERROR + 4)
#define ERROR_OUTSIDE_FLASH (NOERROR + 5)
#define ERROR_NO_DEVICE (NOERROR + 6)
#define ERROR_OPERATION (NOERROR + 7)

#define FLASH_BASE 0x08000000u
#define SECTOR_SIZE 1024u
#define SECTOR_COUNT 128u
#define TRANSFER_SIZE 1024u

/* ---- the device: one interface at a time, the printer's or its bootloader's ---- */

typedef struct { const GUID *guid; const char *path; uint32_t devinst; const char *service; } Interface;

enum { MODE_PRINTER, MODE_DFU };
static const Interface interfaces[2] = {
    { &GUID_PRINTER, "\\\\?\\usb#vid_20d1&pid_7008#0001#{28d78fad-5a12-11d1-ae5b-0000f803a8c2}", 0x101, "usbprint" },
    { &GUID_DFU, "\\\\?\\usb#vid_0483&pid_df11#0001#{3fe809ab-fb91-4cb5-a643-69670d52366e}", 0x102, "STTub30" },
};
static int mode = MODE_PRINTER;
static unsigned boots; /* a port opened before the last mode change is stale */

#define HUB_DEVINST 0x100u
#define LOCATION "Port_#0002.Hub_#0003"

static const Interface *present(void) { return &interfaces[mode]; }

static int guid_eq(const GUID *a, const GUID *b) { return memcmp(a, b, sizeof(GUID)) == 0; }

/* ---- user32: device notifications, posted into Mono's Windows Forms ---- */

typedef struct { int32_t size, devicetype, reserved; GUID classguid; char name[255]; } DevBroadcast;

typedef struct { void *hwnd; GUID guid; } Registration;
static Registration registrations[64];
static int nregistrations;
static DevBroadcast messages[32]; /* read later on the window's thread, so kept in a ring */
static int nmessages;

void *RegisterDeviceNotification(void *hwnd, DevBroadcast *filter, int flags)
{
    (void)flags;
    if (nregistrations == 64 || filter->devicetype != 5)
        return NULL;
    registrations[nregistrations].hwnd = hwnd;
    registrations[nregistrations].guid = filter->classguid;
    return &registrations[nregistrations++];
}

/* Calls System.Windows.Forms.XplatUI.PostMessage; must run on a managed thread. */
static void post_message(void *hwnd, int32_t msg, intptr_t wparam, void *lparam)
{
    static void *(*image_loaded)(const char *);
    static void *(*class_from_name)(void *, const char *, const char *);
    static void *(*method_from_name)(void *, const char *, int);
    static void *(*runtime_invoke)(void *, void *, void **, void **);
    static void *method;
    if (!method) {
        image_loaded = (void *(*)(const char *))dlsym(RTLD_DEFAULT, "mono_image_loaded");
        class_from_name = (void *(*)(void *, const char *, const char *))dlsym(RTLD_DEFAULT, "mono_class_from_name");
        method_from_name = (void *(*)(void *, const char *, int))dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
        runtime_invoke = (void *(*)(void *, void *, void **, void **))dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
        void *image = image_loaded && class_from_name && method_from_name && runtime_invoke
            ? image_loaded("System.Windows.Forms") : NULL;
        void *klass = image ? class_from_name(image, "System.Windows.Forms", "XplatUI") : NULL;
        method = klass ? method_from_name(klass, "PostMessage", 4) : NULL;
        if (!method)
            return;
    }
    void *args[4] = { &hwnd, &msg, &wparam, &lparam };
    void *exception = NULL;
    runtime_invoke(method, NULL, args, &exception);
}

static void switch_mode(int to)
{
    fprintf(stderr, "usbhost: %s interface gone, %s interface arrived\n",
            to == MODE_DFU ? "printer" : "DFU", to == MODE_DFU ? "DFU" : "printer");
    mode = to;
    boots++;
    for (int i = 0; i < nregistrations; i++) {
        if (!guid_eq(&registrations[i].guid, present()->guid))
            continue;
        DevBroadcast *message = &messages[nmessages++ % 32];
        memset(message, 0, sizeof *message);
        message->size = sizeof *message;
        message->devicetype = 5;
        message->classguid = *present()->guid;
        strncpy(message->name, present()->path, sizeof message->name - 1);
        post_message(registrations[i].hwnd, 0x0219 /* WM_DEVICECHANGE */, 0x8000 /* DBT_DEVICEARRIVAL */, message);
    }
}

/* ---- hprtio: the printer ---- */

typedef struct { int open; unsigned boot; } Port;

static uint8_t replies[256];
static int nreplies;
static int setting = -1;

int dalnerix_io_port_creator(Port **handle, const char *name)
{
    if (memcmp(name, "USB", 3) != 0)
        return -1;
    *handle = calloc(1, sizeof(Port));
    return 0;
}

int dalnerix_io_port_destroy(Port *port) { free(port); return 0; }

int dalnerix_io_open(Port *port)
{
    if (mode != MODE_PRINTER)
        return -1;
    port->open = 1;
    port->boot = boots;
    return 0;
}

int dalnerix_io_close(Port *port) { port->open = 0; return 0; }

static int usable(const Port *port) { return mode == MODE_PRINTER && port->open && port->boot == boots; }

int dalnerix_io_read(Port *port, uint8_t *buffer, int offset, int length, int *transferred)
{
    *transferred = 0;
    if (!usable(port))
        return -1;
    int n = length < nreplies ? length : nreplies;
    memcpy(buffer + offset, replies, n);
    memmove(replies, replies + n, nreplies - n);
    nreplies -= n;
    *transferred = n;
    return 0;
}

static int starts(const uint8_t *data, int length, const char *command, int n)
{
    return length >= n && memcmp(data, command, n) == 0;
}

int dalnerix_io_write(Port *port, const uint8_t *buffer, int offset, int length, int *transferred)
{
    *transferred = 0;
    if (!usable(port))
        return -1;
    const uint8_t *data = buffer + offset;
    *transferred = length;
    for (int i = 0; i < length;) {
        if (starts(data + i, length - i, "\x1D(E\x03\x00\x01IN", 8)) {
            if (nreplies < (int)sizeof replies)
                replies[nreplies++] = '1';
            fprintf(stderr, "printer: setting mode entered, answered '1'\n");
            i += 8;
        } else if (starts(data + i, length - i, "\x1D(E\x03\x00\x0F\x02", 7) && length - i >= 8) {
            setting = data[i + 7];
            fprintf(stderr, "printer: setting '%c' taken\n", setting);
            i += 8;
        } else if (starts(data + i, length - i, "\x1D(E\x04\x00\x02OUT", 9)) {
            fprintf(stderr, "printer: setting mode ended, setting '%c' kept\n", setting);
            i += 9;
        } else if (starts(data + i, length - i, "\x1Du\x55\xAA", 4)) {
            fprintf(stderr, "printer: rebooting into its DFU bootloader\n");
            nreplies = 0;
            switch_mode(MODE_DFU);
            break;
        } else {
            i++;
        }
    }
    return 0;
}

int dalnerix_io_control(Port *port, int code, const char *text, const uint8_t *input, int input_size,
                        uint8_t *output, int output_size, int *returned)
{
    (void)text; (void)input; (void)input_size;
    *returned = 0;
    if (!usable(port) || (code != 0x05 && code != 0x07) || output_size < 1)
        return -1;
    output[0] = 1;
    *returned = 1;
    return 0;
}

/* ---- kernel32 ---- */

void *CreateFile(const char *name, uint32_t access, uint32_t share, void *security, uint32_t disposition,
                 uint32_t flags, void *template_file)
{
    (void)access; (void)share; (void)security; (void)disposition; (void)flags; (void)template_file;
    /* a value that is no file descriptor of Mono's, so closing it there only fails */
    return name && strcasecmp(name, present()->path) == 0 ? (void *)(intptr_t)0x7ff00001 : (void *)(intptr_t)-1;
}

/* ---- setupapi: the device tree ---- */

typedef struct { int count; const Interface *items[1]; } DevInfoSet;
typedef struct { int32_t size; GUID guid; int32_t flags; uintptr_t reserved; } InterfaceData;
typedef struct { uint32_t size; GUID guid; uint32_t devinst; uintptr_t reserved; } DevInfoData;

void *SetupDiGetClassDevs(const GUID *guid, void *enumerator, void *parent, uint32_t flags)
{
    (void)enumerator; (void)parent; (void)flags;
    DevInfoSet *set = calloc(1, sizeof *set);
    if (guid_eq(guid, present()->guid))
        set->items[set->count++] = present();
    return set;
}

int SetupDiDestroyDeviceInfoList(DevInfoSet *set) { free(set); return 1; }

int SetupDiEnumDeviceInterfaces(DevInfoSet *set, void *devinfo, const GUID *guid, uint32_t index, InterfaceData *data)
{
    (void)devinfo; (void)guid;
    if (index >= (uint32_t)set->count)
        return 0;
    data->guid = *set->items[index]->guid;
    data->flags = 1;
    data->reserved = index;
    return 1;
}

int SetupDiGetDeviceInterfaceDetail(DevInfoSet *set, InterfaceData *data, uint8_t *detail, uint32_t size,
                                    uint32_t *required, DevInfoData *devinfo)
{
    const Interface *item = set->items[data->reserved];
    uint32_t need = 4 + strlen(item->path) + 1;
    if (required)
        *required = need;
    if (!detail || size < need)
        return 0;
    strcpy((char *)detail + 4, item->path);
    if (devinfo) {
        devinfo->guid = *item->guid;
        devinfo->devinst = item->devinst;
    }
    return 1;
}

static int copy_string(const char *text, uint8_t *buffer, uint32_t size, uint32_t *length)
{
    uint32_t need = strlen(text) + 1;
    *length = need;
    if (!buffer || size < need)
        return 0;
    memcpy(buffer, text, need);
    return 1;
}

int SetupDiGetDeviceRegistryProperty(DevInfoSet *set, DevInfoData *devinfo, uint32_t property, uint32_t *type,
                                     uint8_t *buffer, uint32_t size, uint32_t *required)
{
    (void)set; (void)devinfo;
    *type = 1; /* REG_SZ */
    return property == 0x0D /* SPDRP_LOCATION_INFORMATION */ && copy_string(LOCATION, buffer, size, required);
}

int CM_Get_Parent(uint32_t *parent, uint32_t devinst, uint32_t flags)
{
    (void)flags;
    if (devinst != present()->devinst)
        return 0x0D; /* CR_NO_SUCH_DEVNODE */
    *parent = HUB_DEVINST;
    return 0;
}

int CM_Get_DevNode_Registry_Property(uint32_t devinst, uint32_t property, uint32_t *type, uint8_t *buffer,
                                     uint32_t *length, uint32_t flags)
{
    (void)flags;
    const char *text = NULL;
    if (property == 0x05) /* CM_DRP_SERVICE */
        text = devinst == HUB_DEVINST ? "usbhub" : devinst == present()->devinst ? present()->service : NULL;
    else if (property == 0x0E && devinst == present()->devinst) /* CM_DRP_LOCATION_INFORMATION */
        text = LOCATION;
    if (!text)
        return 0x25; /* CR_NO_SUCH_VALUE */
    *type = 1;
    return copy_string(text, buffer, *length, length) ? 0 : 0x1A; /* CR_BUFFER_SMALL */
}

/* ---- STDFUFiles: DfuSe files and images ---- */

typedef struct { uint32_t address, size; uint8_t *data; } Element;
typedef struct { uint8_t alternate; char name[256]; int count; Element *elements; } Image;
typedef struct { int count; Image *images; } DfuFile;

static uint32_t read32(const uint8_t *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }

static Image *copy_image(const Image *source)
{
    Image *image = malloc(sizeof *image);
    *image = *source;
    image->elements = calloc(source->count ? source->count : 1, sizeof(Element));
    for (int i = 0; i < source->count; i++) {
        image->elements[i] = source->elements[i];
        image->elements[i].data = malloc(source->elements[i].size ? source->elements[i].size : 1);
        memcpy(image->elements[i].data, source->elements[i].data, source->elements[i].size);
    }
    return image;
}

static void free_image(Image *image)
{
    for (int i = 0; i < image->count; i++)
        free(image->elements[i].data);
    free(image->elements);
}

static void free_file(DfuFile *file)
{
    for (int i = 0; i < file->count; i++)
        free_image(&file->images[i]);
    free(file->images);
    free(file);
}

/* Reads the targets of a DfuSe file whose prefix, suffix and CRC are already checked. */
static uint32_t parse_targets(const uint8_t *bytes, uint32_t end, DfuFile *file)
{
    uint32_t pos = 11;
    for (int t = 0; t < file->count; t++) {
        Image *image = &file->images[t];
        if (end - pos < 274 || memcmp(bytes + pos, "Target", 6) != 0)
            return ERROR_FORMAT;
        image->alternate = bytes[pos + 6];
        memcpy(image->name, bytes + pos + 11, 255);
        uint32_t count = read32(bytes + pos + 270);
        pos += 274;
        image->elements = calloc(count ? count : 1, sizeof(Element));
        for (; image->count < (int)count; image->count++) {
            Element *element = &image->elements[image->count];
            if (end - pos < 8 || end - pos - 8 < read32(bytes + pos + 4))
                return ERROR_FORMAT;
            element->address = read32(bytes + pos);
            element->size = read32(bytes + pos + 4);
            element->data = malloc(element->size ? element->size : 1);
            memcpy(element->data, bytes + pos + 8, element->size);
            pos += 8 + element->size;
        }
    }
    return NOERROR;
}

static uint32_t crc32_dfu(const uint8_t *data, uint32_t length)
{
    uint32_t crc = 0xFFFFFFFF;
    for (uint32_t i = 0; i < length; i++) {
        crc ^= data[i];
        for (int bit = 0; bit < 8; bit++)
            crc = crc & 1 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
    }
    return crc;
}

uint32_t STDFUFILES_OpenExistingDFUFile(const char *path, DfuFile **handle, int16_t *vid, int16_t *pid,
                                        int16_t *bcd, uint8_t *count)
{
    *handle = NULL;
    char *unix_path = strdup(path);
    for (char *c = unix_path; *c; c++)
        if (*c == '\\')
            *c = '/';
    FILE *f = fopen(unix_path, "rb");
    free(unix_path);
    if (!f)
        return ERROR_FILE;
    fseek(f, 0, SEEK_END);
    long length = ftell(f);
    fseek(f, 0, SEEK_SET);
    uint8_t *bytes = malloc(length > 0 ? length : 1);
    int read_all = fread(bytes, 1, length, f) == (size_t)length;
    fclose(f);
    const uint8_t *suffix = bytes + length - 16;
    uint32_t result = NOERROR;
    if (!read_all || length < 11 + 16 || memcmp(bytes, "DfuSe", 5) != 0 || bytes[5] != 1
        || read32(bytes + 6) != (uint32_t)length - 16 || memcmp(suffix + 6, "\x1A\x01UFD\x10", 6) != 0)
        result = ERROR_FORMAT;
    else if (crc32_dfu(bytes, length - 4) != read32(suffix + 12))
        result = ERROR_CRC;
    DfuFile *file = calloc(1, sizeof *file);
    if (result == NOERROR) {
        file->count = bytes[10];
        file->images = calloc(file->count ? file->count : 1, sizeof(Image));
        result = parse_targets(bytes, length - 16, file);
    }
    if (result == NOERROR) {
        *bcd = suffix[0] | suffix[1] << 8;
        *pid = suffix[2] | suffix[3] << 8;
        *vid = suffix[4] | suffix[5] << 8;
        *count = file->count;
        *handle = file;
    } else {
        free_file(file);
    }
    free(bytes);
    return result;
}

uint32_t STDFUFILES_CloseDFUFile(DfuFile *file)
{
    if (!file)
        return ERROR_HANDLE;
    free_file(file);
    return NOERROR;
}

uint32_t STDFUFILES_ReadImageFromDFUFile(DfuFile *file, int32_t rank, Image **image)
{
    *image = NULL;
    if (!file || rank < 0 || rank >= file->count)
        return ERROR_HANDLE;
    *image = copy_image(&file->images[rank]);
    return NOERROR;
}

uint32_t STDFUFILES_DuplicateImage(Image *source, Image **destination)
{
    *destination = NULL;
    if (!source)
        return ERROR_HANDLE;
    *destination = copy_image(source);
    return NOERROR;
}

uint32_t STDFUFILES_DestroyImage(Image **image)
{
    if (!image || !*image)
        return ERROR_HANDLE;
    free_image(*image);
    free(*image);
    *image = NULL;
    return NOERROR;
}

/* ---- STDFUPRT: the DFU operations on the device's internal flash ---- */

#pragma pack(push, 1)
typedef struct { uint32_t start, aliased, index, size; uint8_t type; int32_t use; } MappingSector;
typedef struct { uint8_t alternate; char name[260]; uint32_t count; MappingSector *sectors; } Mapping;
typedef struct { uint8_t status, poll_timeout[3], state, string; } DfuStatus;
typedef struct {
    GUID dfu_guid, app_guid;
    int32_t operation, dont_send_ff;
    Image *image;
    char device[260];
    uint32_t tag;
    uint8_t percent;
    uint16_t transfer_size;
    DfuStatus last_status;
    int32_t request;
    uint32_t block, length, address, element, error;
    void *device_handle;
} Context;
#pragma pack(pop)

enum { OPERATION_RETURN = 1, OPERATION_ERASE = 3, OPERATION_UPGRADE = 4 };

/* Every element must lie in the flash's sectors. */
uint32_t STDFUFILES_FilterImageForOperation(Image *image, Mapping *mapping, uint32_t operation, int32_t truncate)
{
    (void)operation; (void)truncate;
    if (!image || !mapping || mapping->count == 0)
        return ERROR_HANDLE;
    uint32_t start = mapping->sectors[0].start;
    uint32_t end = mapping->sectors[mapping->count - 1].start + mapping->sectors[mapping->count - 1].size;
    for (int i = 0; i < image->count; i++)
        if (image->elements[i].address < start || image->elements[i].address > end
            || end - image->elements[i].address < image->elements[i].size)
            return ERROR_OUTSIDE_FLASH;
    return NOERROR;
}

static int dfu_device(const char *path) { return mode == MODE_DFU && strcasecmp(path, present()->path) == 0; }

uint32_t STDFUPRT_CreateMappingFromDevice(const char *device, Mapping **mapping, uint32_t *count)
{
    *mapping = NULL;
    *count = 0;
    if (!dfu_device(device))
        return ERROR_NO_DEVICE;
    Mapping *map = calloc(1, sizeof *map);
    strcpy(map->name, "@Internal Flash");
    map->count = SECTOR_COUNT;
    map->sectors = calloc(SECTOR_COUNT, sizeof(MappingSector));
    for (uint32_t i = 0; i < SECTOR_COUNT; i++) {
        map->sectors[i].start = map->sectors[i].aliased = FLASH_BASE + i * SECTOR_SIZE;
        map->sectors[i].index = i;
        map->sectors[i].size = SECTOR_SIZE;
        map->sectors[i].type = 0x07; /* readable, erasable, writeable */
        map->sectors[i].use = 1;
    }
    *mapping = map;
    *count = 1;
    return NOERROR;
}

uint32_t STDFUPRT_DestroyMapping(Mapping **mapping)
{
    if (!mapping || !*mapping)
        return ERROR_HANDLE;
    free((*mapping)->sectors);
    free(*mapping);
    *mapping = NULL;
    return NOERROR;
}

static FILE *open_flash(void)
{
    const char *path = getenv("USBHOST_FLASH");
    if (!path || !*path)
        path = "usbhost-flash.bin";
    FILE *f = fopen(path, "r+b");
    if (!f && (f = fopen(path, "w+b")) != NULL)
        for (uint32_t i = 0; i < SECTOR_COUNT * SECTOR_SIZE; i++)
            fputc(0xFF, f);
    return f;
}

static int write_flash(uint32_t address, const uint8_t *data, uint32_t length, int erase)
{
    FILE *f = open_flash();
    if (!f)
        return 0;
    fseek(f, address - FLASH_BASE, SEEK_SET);
    for (uint32_t i = 0; i < length; i++)
        fputc(erase ? 0xFF : data[i], f);
    fclose(f);
    return 1;
}

/* The running operation: its steps are the sectors to erase or the blocks to write. */
static struct { uint32_t code; int operation; Image *image; uint32_t step, steps; } running;
static uint32_t last_code;

static int sector_touched(const Image *image, uint32_t sector)
{
    uint32_t start = FLASH_BASE + sector * SECTOR_SIZE;
    for (int i = 0; i < image->count; i++)
        if (image->elements[i].address < start + SECTOR_SIZE
            && image->elements[i].address + image->elements[i].size > start)
            return 1;
    return 0;
}

static uint32_t count_steps(const Image *image, int operation)
{
    uint32_t steps = 0;
    for (uint32_t s = 0; operation == OPERATION_ERASE && s < SECTOR_COUNT; s++)
        steps += sector_touched(image, s);
    for (int i = 0; operation == OPERATION_UPGRADE && i < image->count; i++)
        steps += (image->elements[i].size + TRANSFER_SIZE - 1) / TRANSFER_SIZE;
    return steps;
}

/* Carries out step number running.step and tells the address it worked on. */
static int do_step(uint32_t *address)
{
    uint32_t n = running.step;
    if (running.operation == OPERATION_ERASE) {
        for (uint32_t s = 0; s < SECTOR_COUNT; s++)
            if (sector_touched(running.image, s) && n-- == 0) {
                *address = FLASH_BASE + s * SECTOR_SIZE;
                return write_flash(*address, NULL, SECTOR_SIZE, 1);
            }
    }
    for (int i = 0; i < running.image->count; i++) {
        Element *element = &running.image->elements[i];
        uint32_t blocks = (element->size + TRANSFER_SIZE - 1) / TRANSFER_SIZE;
        if (n >= blocks) {
            n -= blocks;
            continue;
        }
        uint32_t offset = n * TRANSFER_SIZE;
        uint32_t length = element->size - offset < TRANSFER_SIZE ? element->size - offset : TRANSFER_SIZE;
        *address = element->address + offset;
        return write_flash(*address, element->data + offset, length, 0);
    }
    return 0;
}

uint32_t STDFUPRT_LaunchOperation(Context *context, uint32_t *code)
{
    *code = 0;
    if (!dfu_device(context->device))
        return ERROR_NO_DEVICE;
    if (context->operation == OPERATION_RETURN) {
        fprintf(stderr, "usbhost: DFU device leaves DFU mode\n");
        switch_mode(MODE_PRINTER);
        running.code = *code = ++last_code;
        running.operation = OPERATION_RETURN;
        running.step = running.steps = 0;
        return NOERROR;
    }
    if ((context->operation != OPERATION_ERASE && context->operation != OPERATION_UPGRADE) || !context->image)
        return ERROR_OPERATION;
    running.code = *code = ++last_code;
    running.operation = context->operation;
    running.image = context->image;
    running.step = 0;
    running.steps = count_steps(context->image, context->operation);
    context->percent = 0;
    context->error = NOERROR;
    return NOERROR;
}

uint32_t STDFUPRT_GetOperationStatus(uint32_t code, Context *context)
{
    if (code == 0 || code != running.code)
        return ERROR_OPERATION;
    context->transfer_size = TRANSFER_SIZE;
    context->error = NOERROR;
    context->last_status.status = 0;
    if (running.step < running.steps) {
        if (!do_step(&context->address)) {
            context->error = ERROR_OPERATION;
            context->last_status.status = 0x03; /* errWRITE */
            context->last_status.state = 10;    /* dfuERROR */
            return NOERROR;
        }
        running.step++;
    }
    context->percent = running.steps ? running.step * 100 / running.steps : 100;
    context->last_status.state = context->percent == 100 ? 2 : 5; /* dfuIDLE, dfuDNLOAD-IDLE */
    return NOERROR;
}

uint32_t STDFUPRT_StopOperation(uint32_t code, Context *context)
{
    (void)context;
    if (code == 0 || code != running.code)
        return ERROR_OPERATION;
    running.code = 0;
    return NOERROR;
}
