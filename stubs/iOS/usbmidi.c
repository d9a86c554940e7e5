/* Stand-in for the iOS app's native USB MIDI layer: keeps the parameters set and records notes. */
#define PARAMETER_COUNT 256

static int parameters[PARAMETER_COUNT];
static int last_note[3];
static int note_count;

void _initSDK(void) {}

void _setParameter(int usbMidiType, int value)
{
    if (usbMidiType >= 0 && usbMidiType < PARAMETER_COUNT) parameters[usbMidiType] = value;
}

int _getParameter(int usbMidiType)
{
    return usbMidiType >= 0 && usbMidiType < PARAMETER_COUNT ? parameters[usbMidiType] : 0;
}

void _note(int key, int velocity, int open)
{
    last_note[0] = key;
    last_note[1] = velocity;
    last_note[2] = open;
    note_count++;
}

int _noteCount(int *lastNote)
{
    for (int i = 0; i < 3; i++) lastNote[i] = last_note[i];
    return note_count;
}
