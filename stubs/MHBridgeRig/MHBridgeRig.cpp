// MHBridgeRig stand-in: a small stand-in for Epic's DNA reader and RigLogic behind the native
// MHBridgeRig plugin. It reads a plain-text stand-in DNA (one record a line, '#' starts a comment;
// the records are described at the top of face.dna), not Epic's binary DNA format, and evaluates the rig
// linearly. Written for this project from its callers (MHBridgeNative, MHRig, MHFace); it exports
// only the functions those callers reach.
#include <algorithm>
#include <cerrno>
#include <cmath>
#include <cstdio>
#include <cstdlib>
#include <cstring>
#include <fstream>
#include <sstream>
#include <string>
#include <vector>

#define MHR_API extern "C" __attribute__((visibility("default")))

namespace {

struct Joint { std::string name; int parent; float t[3], r[3]; };
struct Gui2Raw { int gui, raw; float from, to, slope, cut; };
struct JointOut { int raw, joint, attr; float coef; int lods; };
struct ChannelOut { int raw, channel; float coef; int lods; };
struct MapOut { int raw, map; float coef; };
struct Mesh { std::string name; std::vector<int> channels; };

struct Dna {
    int translationUnit = 0, rotationUnit = 0, lods = 1;   // cm, degrees
    std::vector<Joint> joints;
    std::vector<std::string> guis, raws, channels, maps;
    std::vector<Gui2Raw> gui2raw;
    std::vector<JointOut> jointOut;
    std::vector<ChannelOut> channelOut;
    std::vector<MapOut> mapOut;
    std::vector<Mesh> meshes;
};

struct Rig { Dna dna; };   // the rig keeps its own copy, so it outlives the DNA handle

struct Instance {
    int lods = 1, lod = 0;
    std::vector<float> gui, raw, joints, channels, maps;
};

struct Blob { std::string bytes; };

thread_local std::string g_error;

void setError(const std::string& e) { g_error = e; }

// Which records a data layer keeps: 'h' header, 'n' names and joints, 'r' rows, 'm' meshes.
bool layerKeeps(int layer, char kind) {
    switch (layer) {
        case 1: return kind == 'h';
        case 2: return kind == 'h' || kind == 'n';
        case 3: return kind != 'm';
        case 4: return kind != 'r';
        default: return true;   // 0 all, 5 runtime (= all in this stand-in)
    }
}

bool validLayer(int layer) { return layer >= 0 && layer <= 5; }

int findName(const std::vector<std::string>& names, const std::string& n) {
    for (size_t i = 0; i < names.size(); i++) if (names[i] == n) return (int)i;
    return -1;
}

int findJoint(const Dna& d, const std::string& n) {
    for (size_t i = 0; i < d.joints.size(); i++) if (d.joints[i].name == n) return (int)i;
    return -1;
}

bool parseFloat(const std::string& s, float& out) {
    const char* c = s.c_str();
    char* end = nullptr;
    errno = 0;
    out = std::strtof(c, &end);
    return end != c && *end == '\0' && errno == 0 && std::isfinite(out);
}

bool parseInt(const std::string& s, int& out) {
    const char* c = s.c_str();
    char* end = nullptr;
    errno = 0;
    long v = std::strtol(c, &end, 10);
    if (end == c || *end != '\0' || errno != 0 || v < -1000000000L || v > 1000000000L) return false;
    out = (int)v;
    return true;
}

// Parses one record (already split into tokens) into the DNA; returns "" or the reason it is bad.
std::string parseRecord(Dna& d, const std::vector<std::string>& tk, int layer) {
    const std::string& k = tk[0];
    const size_t n = tk.size();
    char kind;
    if (k == "units" || k == "lods") kind = 'h';
    else if (k == "joint" || k == "gui" || k == "raw" || k == "channel" || k == "map") kind = 'n';
    else if (k == "gui2raw" || k == "joint_out" || k == "channel_out" || k == "map_out") kind = 'r';
    else if (k == "mesh") kind = 'm';
    else if (k == "dna") return "'dna' record is allowed only as the first record";
    else return "unknown record '" + k + "'";
    if (!layerKeeps(layer, kind)) return "";

    auto want = [&](size_t fields) -> std::string {
        return n == fields ? "" : "wrong field count for '" + k + "' (want " + std::to_string(fields - 1) +
                                      ", got " + std::to_string(n - 1) + ")";
    };
    auto resolve = [&](const std::vector<std::string>& names, const std::string& what, const std::string& nm,
                       int& idx) -> std::string {
        idx = findName(names, nm);
        return idx < 0 ? "unknown " + what + " '" + nm + "'" : "";
    };
    auto floats = [&](size_t first, size_t count, float* out) -> std::string {
        for (size_t i = 0; i < count; i++)
            if (!parseFloat(tk[first + i], out[i])) return "bad number '" + tk[first + i] + "'";
        return "";
    };
    auto lodsField = [&](const std::string& s, int& out) -> std::string {
        return parseInt(s, out) && out >= 0 ? "" : "bad lods '" + s + "'";
    };
    std::string e;

    if (k == "units") {
        if (!(e = want(3)).empty()) return e;
        if (tk[1] == "cm") d.translationUnit = 0; else if (tk[1] == "m") d.translationUnit = 1;
        else return "bad translation unit '" + tk[1] + "' (cm|m)";
        if (tk[2] == "degrees") d.rotationUnit = 0; else if (tk[2] == "radians") d.rotationUnit = 1;
        else return "bad rotation unit '" + tk[2] + "' (degrees|radians)";
    } else if (k == "lods") {
        if (!(e = want(2)).empty()) return e;
        if (!parseInt(tk[1], d.lods) || d.lods < 1) return "bad lod count '" + tk[1] + "'";
    } else if (k == "joint") {
        if (!(e = want(9)).empty()) return e;
        Joint j;
        j.name = tk[1];
        if (findJoint(d, j.name) >= 0) return "duplicate joint '" + j.name + "'";
        if (!parseInt(tk[2], j.parent) || j.parent < -1 || j.parent >= (int)d.joints.size())
            return "bad parent '" + tk[2] + "' (an earlier joint's index or -1)";
        if (!(e = floats(3, 3, j.t)).empty() || !(e = floats(6, 3, j.r)).empty()) return e;
        d.joints.push_back(j);
    } else if (k == "gui" || k == "raw" || k == "channel" || k == "map") {
        if (!(e = want(2)).empty()) return e;
        std::vector<std::string>& names = k == "gui" ? d.guis : k == "raw" ? d.raws : k == "channel" ? d.channels : d.maps;
        if (findName(names, tk[1]) >= 0) return "duplicate " + k + " '" + tk[1] + "'";
        names.push_back(tk[1]);
    } else if (k == "gui2raw") {
        if (!(e = want(7)).empty()) return e;
        Gui2Raw g;
        if (!(e = resolve(d.guis, "gui control", tk[1], g.gui)).empty() ||
            !(e = resolve(d.raws, "raw control", tk[2], g.raw)).empty()) return e;
        float f[4];
        if (!(e = floats(3, 4, f)).empty()) return e;
        g.from = f[0]; g.to = f[1]; g.slope = f[2]; g.cut = f[3];
        d.gui2raw.push_back(g);
    } else if (k == "joint_out") {
        if (!(e = want(6)).empty()) return e;
        JointOut o;
        if (!(e = resolve(d.raws, "raw control", tk[1], o.raw)).empty()) return e;
        if ((o.joint = findJoint(d, tk[2])) < 0) return "unknown joint '" + tk[2] + "'";
        if (!parseInt(tk[3], o.attr) || o.attr < 0 || o.attr > 8) return "bad attribute '" + tk[3] + "' (0-8)";
        if (!(e = floats(4, 1, &o.coef)).empty() || !(e = lodsField(tk[5], o.lods)).empty()) return e;
        d.jointOut.push_back(o);
    } else if (k == "channel_out") {
        if (!(e = want(5)).empty()) return e;
        ChannelOut o;
        if (!(e = resolve(d.raws, "raw control", tk[1], o.raw)).empty() ||
            !(e = resolve(d.channels, "channel", tk[2], o.channel)).empty() ||
            !(e = floats(3, 1, &o.coef)).empty() || !(e = lodsField(tk[4], o.lods)).empty()) return e;
        d.channelOut.push_back(o);
    } else if (k == "map_out") {
        if (!(e = want(4)).empty()) return e;
        MapOut o;
        if (!(e = resolve(d.raws, "raw control", tk[1], o.raw)).empty() ||
            !(e = resolve(d.maps, "animated map", tk[2], o.map)).empty() ||
            !(e = floats(3, 1, &o.coef)).empty()) return e;
        d.mapOut.push_back(o);
    } else {   // mesh
        if (n < 2) return "'mesh' needs a name";
        Mesh m;
        m.name = tk[1];
        for (const Mesh& other : d.meshes) if (other.name == m.name) return "duplicate mesh '" + m.name + "'";
        for (size_t i = 2; i < n; i++) {
            int c;
            if (!(e = resolve(d.channels, "channel", tk[i], c)).empty()) return e;
            m.channels.push_back(c);
        }
        d.meshes.push_back(m);
    }
    return "";
}

// Parses the whole text; returns null and sets the error on failure. `where` prefixes messages.
Dna* parseDna(const std::string& text, int layer, const std::string& where) {
    if (!validLayer(layer)) { setError(where + "bad data layer " + std::to_string(layer)); return nullptr; }
    Dna* d = new Dna();
    std::istringstream in(text.compare(0, 3, "\xEF\xBB\xBF") == 0 ? text.substr(3) : text);   // tolerate a UTF-8 BOM
    std::string line;
    int lineNo = 0;
    bool sawHeader = false;
    while (std::getline(in, line)) {
        lineNo++;
        std::string body = line.substr(0, line.find('#'));
        std::istringstream ls(body);
        std::vector<std::string> tk;
        for (std::string t; ls >> t;) tk.push_back(t);
        if (tk.empty()) continue;
        std::string err;
        if (!sawHeader) {
            if (tk.size() != 2 || tk[0] != "dna" || tk[1] != "1") err = "first record must be 'dna 1'";
            sawHeader = true;
        } else {
            err = parseRecord(*d, tk, layer);
        }
        if (!err.empty()) {
            std::string shown = line;
            while (!shown.empty() && (shown.back() == '\r' || shown.back() == ' ' || shown.back() == '\t')) shown.pop_back();
            setError(where + "line " + std::to_string(lineNo) + ": " + err + " (in \"" + shown + "\")");
            delete d;
            return nullptr;
        }
    }
    if (!sawHeader) { setError(where + "no records (a DNA starts with 'dna 1')"); delete d; return nullptr; }
    return d;
}

std::string fmt(float v) {
    char b[32];
    std::snprintf(b, sizeof b, "%.9g", (double)v);
    return b;
}

std::string writeDna(const Dna& d, int layer) {
    std::ostringstream o;
    o << "# MHBridgeRig stand-in DNA (plain text, not Epic's format), written with data layer " << layer << "\n";
    o << "dna 1\n";
    o << "units " << (d.translationUnit == 1 ? "m" : "cm") << " " << (d.rotationUnit == 1 ? "radians" : "degrees") << "\n";
    o << "lods " << d.lods << "\n";
    if (layerKeeps(layer, 'n')) {
        for (const Joint& j : d.joints)
            o << "joint " << j.name << " " << j.parent << " " << fmt(j.t[0]) << " " << fmt(j.t[1]) << " " << fmt(j.t[2])
              << " " << fmt(j.r[0]) << " " << fmt(j.r[1]) << " " << fmt(j.r[2]) << "\n";
        for (const std::string& s : d.guis) o << "gui " << s << "\n";
        for (const std::string& s : d.raws) o << "raw " << s << "\n";
        for (const std::string& s : d.channels) o << "channel " << s << "\n";
        for (const std::string& s : d.maps) o << "map " << s << "\n";
    }
    if (layerKeeps(layer, 'r')) {
        for (const Gui2Raw& g : d.gui2raw)
            o << "gui2raw " << d.guis[g.gui] << " " << d.raws[g.raw] << " " << fmt(g.from) << " " << fmt(g.to) << " "
              << fmt(g.slope) << " " << fmt(g.cut) << "\n";
        for (const JointOut& r : d.jointOut)
            o << "joint_out " << d.raws[r.raw] << " " << d.joints[r.joint].name << " " << r.attr << " " << fmt(r.coef)
              << " " << r.lods << "\n";
        for (const ChannelOut& r : d.channelOut)
            o << "channel_out " << d.raws[r.raw] << " " << d.channels[r.channel] << " " << fmt(r.coef) << " " << r.lods << "\n";
        for (const MapOut& r : d.mapOut)
            o << "map_out " << d.raws[r.raw] << " " << d.maps[r.map] << " " << fmt(r.coef) << "\n";
    }
    if (layerKeeps(layer, 'm')) {
        for (const Mesh& m : d.meshes) {
            o << "mesh " << m.name;
            for (int c : m.channels) o << " " << d.channels[c];
            o << "\n";
        }
    }
    return o.str();
}

// Name getters: up to cap-1 chars plus NUL; the full length, or -1 for a bad index.
int copyName(const std::string* name, char* buf, int cap) {
    if (!name) return -1;
    if (buf && cap > 0) {
        size_t n = std::min(name->size(), (size_t)(cap - 1));
        std::memcpy(buf, name->data(), n);
        buf[n] = '\0';
    }
    return (int)name->size();
}

const std::string* at(const std::vector<std::string>& v, int i) {
    return i >= 0 && i < (int)v.size() ? &v[i] : nullptr;
}

// Output getters: min(count, cap) floats; how many were copied.
int copyFloats(const std::vector<float>& src, float* buf, int cap) {
    if (!buf || cap <= 0) return 0;
    int n = std::min((int)src.size(), cap);
    std::copy(src.begin(), src.begin() + n, buf);
    return n;
}

bool matches(const Rig* rig, const Instance* in) {
    const Dna& d = rig->dna;
    return in->gui.size() == d.guis.size() && in->raw.size() == d.raws.size() &&
           in->joints.size() == d.joints.size() * 9 && in->channels.size() == d.channels.size() &&
           in->maps.size() == d.maps.size();
}

}  // namespace

// ---- Errors, loading, writing ----

MHR_API const char* MHR_GetLastError() { return g_error.c_str(); }

MHR_API void* MHR_LoadDNA(const char* path, int dataLayer) {
    if (!path || !*path) { setError("MHR_LoadDNA: no file path given"); return nullptr; }
    std::ifstream f(path, std::ios::binary);
    if (!f) { setError(std::string("cannot read DNA file '") + path + "': " + std::strerror(errno)); return nullptr; }
    std::ostringstream ss;
    ss << f.rdbuf();
    return parseDna(ss.str(), dataLayer, std::string(path) + ": ");
}

MHR_API void* MHR_LoadDNAFromMemory(const unsigned char* data, int size, int dataLayer) {
    if (!data || size <= 0) { setError("MHR_LoadDNAFromMemory: empty DNA buffer (size " + std::to_string(size) + ")"); return nullptr; }
    return parseDna(std::string((const char*)data, (size_t)size), dataLayer, "");
}

MHR_API void MHR_DestroyDNA(void* dna) { delete (Dna*)dna; }

MHR_API void* MHR_WriteDNA(void* dna, int dataLayer) {
    if (!dna) { setError("MHR_WriteDNA: null DNA handle"); return nullptr; }
    if (!validLayer(dataLayer)) { setError("MHR_WriteDNA: bad data layer " + std::to_string(dataLayer)); return nullptr; }
    return new Blob{writeDna(*(Dna*)dna, dataLayer)};
}

MHR_API int MHR_GetBlobSize(void* blob) { return blob ? (int)((Blob*)blob)->bytes.size() : 0; }

MHR_API int MHR_CopyBlob(void* blob, unsigned char* out, int cap) {
    if (!blob || !out || cap <= 0) return 0;
    const std::string& b = ((Blob*)blob)->bytes;
    int n = std::min((int)b.size(), cap);
    std::memcpy(out, b.data(), (size_t)n);
    return n;
}

MHR_API void MHR_DestroyBlob(void* blob) { delete (Blob*)blob; }

// ---- Rig and instance ----

MHR_API void* MHR_CreateRigLogic(void* dna) {
    if (!dna) { setError("MHR_CreateRigLogic: null DNA handle"); return nullptr; }
    return new Rig{*(Dna*)dna};
}

MHR_API void MHR_DestroyRigLogic(void* rig) { delete (Rig*)rig; }

MHR_API void* MHR_CreateInstance(void* rig) {
    if (!rig) { setError("MHR_CreateInstance: null rig handle"); return nullptr; }
    const Dna& d = ((Rig*)rig)->dna;
    Instance* in = new Instance();
    in->lods = d.lods;
    in->gui.assign(d.guis.size(), 0.0f);
    in->raw.assign(d.raws.size(), 0.0f);
    in->joints.assign(d.joints.size() * 9, 0.0f);
    in->channels.assign(d.channels.size(), 0.0f);
    in->maps.assign(d.maps.size(), 0.0f);
    return in;
}

MHR_API void MHR_DestroyInstance(void* inst) { delete (Instance*)inst; }

// ---- DNA queries ----

#define DNA_GET(expr) (dna ? (int)(((const Dna*)dna)->expr) : 0)
MHR_API int MHR_GetLODCount(void* dna) { return DNA_GET(lods); }
MHR_API int MHR_GetGUIControlCount(void* dna) { return DNA_GET(guis.size()); }
MHR_API int MHR_GetRawControlCount(void* dna) { return DNA_GET(raws.size()); }
MHR_API int MHR_GetJointCount(void* dna) { return DNA_GET(joints.size()); }
MHR_API int MHR_GetBlendShapeChannelCount(void* dna) { return DNA_GET(channels.size()); }
MHR_API int MHR_GetAnimatedMapCount(void* dna) { return DNA_GET(maps.size()); }
MHR_API int MHR_GetTranslationUnit(void* dna) { return DNA_GET(translationUnit); }
#undef DNA_GET

MHR_API int MHR_GetJointName(void* dna, int i, char* buf, int cap) {
    const Dna* d = (const Dna*)dna;
    return copyName(d && i >= 0 && i < (int)d->joints.size() ? &d->joints[i].name : nullptr, buf, cap);
}
MHR_API int MHR_GetRawControlName(void* dna, int i, char* buf, int cap) { return copyName(dna ? at(((Dna*)dna)->raws, i) : nullptr, buf, cap); }
MHR_API int MHR_GetGUIControlName(void* dna, int i, char* buf, int cap) { return copyName(dna ? at(((Dna*)dna)->guis, i) : nullptr, buf, cap); }
MHR_API int MHR_GetBlendShapeChannelName(void* dna, int i, char* buf, int cap) { return copyName(dna ? at(((Dna*)dna)->channels, i) : nullptr, buf, cap); }
MHR_API int MHR_GetAnimatedMapName(void* dna, int i, char* buf, int cap) { return copyName(dna ? at(((Dna*)dna)->maps, i) : nullptr, buf, cap); }

// The parent's index; -1 for a root joint and for a bad index.
MHR_API int MHR_GetJointParentIndex(void* dna, int i) {
    const Dna* d = (const Dna*)dna;
    return d && i >= 0 && i < (int)d->joints.size() ? d->joints[i].parent : -1;
}

// Writes rx, ry, rz (DNA rotation units); returns 3, or -1 for a bad index or buffer.
MHR_API int MHR_GetNeutralJointRotation(void* dna, int i, float* out3) {
    const Dna* d = (const Dna*)dna;
    if (!d || !out3 || i < 0 || i >= (int)d->joints.size()) return -1;
    std::copy(d->joints[i].r, d->joints[i].r + 3, out3);
    return 3;
}

// The blend-shape channel that drives target `t` of mesh `m`, or -1.
MHR_API int MHR_GetMeshBlendShapeChannelIndex(void* dna, int m, int t) {
    const Dna* d = (const Dna*)dna;
    if (!d || m < 0 || m >= (int)d->meshes.size()) return -1;
    const std::vector<int>& c = d->meshes[m].channels;
    return t >= 0 && t < (int)c.size() ? c[t] : -1;
}

// ---- Evaluation ----

MHR_API void MHR_SetLOD(void* inst, int lod) {
    if (Instance* in = (Instance*)inst) in->lod = std::max(0, std::min(lod, in->lods - 1));
}

MHR_API int MHR_GetLOD(void* inst) { return inst ? ((Instance*)inst)->lod : 0; }

MHR_API void MHR_SetGUIControl(void* inst, int i, float v) {
    Instance* in = (Instance*)inst;
    if (in && i >= 0 && i < (int)in->gui.size()) in->gui[i] = v;
}

MHR_API void MHR_SetRawControl(void* inst, int i, float v) {
    Instance* in = (Instance*)inst;
    if (in && i >= 0 && i < (int)in->raw.size()) in->raw[i] = v;
}

MHR_API void MHR_SetRawControls(void* inst, const float* src, int count) {
    Instance* in = (Instance*)inst;
    if (!in || !src || count <= 0) return;
    int n = std::min(count, (int)in->raw.size());
    std::copy(src, src + n, in->raw.begin());
}

MHR_API void MHR_MapGUIToRawControls(void* rig, void* inst) {
    Rig* r = (Rig*)rig;
    Instance* in = (Instance*)inst;
    if (!r || !in) { setError("MHR_MapGUIToRawControls: null handle"); return; }
    if (!matches(r, in)) { setError("MHR_MapGUIToRawControls: instance does not belong to this rig"); return; }
    const std::vector<Gui2Raw>& rows = r->dna.gui2raw;
    for (const Gui2Raw& g : rows) in->raw[g.raw] = 0.0f;   // every targeted raw control is overwritten
    for (const Gui2Raw& g : rows) {
        float v = in->gui[g.gui];
        if (g.from <= v && v <= g.to) in->raw[g.raw] += g.slope * v + g.cut;
    }
}

MHR_API void MHR_Calculate(void* rig, void* inst) {
    Rig* r = (Rig*)rig;
    Instance* in = (Instance*)inst;
    if (!r || !in) { setError("MHR_Calculate: null handle"); return; }
    if (!matches(r, in)) { setError("MHR_Calculate: instance does not belong to this rig"); return; }
    const Dna& d = r->dna;
    for (float& v : in->raw) v = std::max(0.0f, std::min(v, 1.0f));
    std::fill(in->joints.begin(), in->joints.end(), 0.0f);
    std::fill(in->channels.begin(), in->channels.end(), 0.0f);
    std::fill(in->maps.begin(), in->maps.end(), 0.0f);
    for (const JointOut& o : d.jointOut)
        if (o.lods > in->lod) in->joints[o.joint * 9 + o.attr] += o.coef * in->raw[o.raw];
    for (const ChannelOut& o : d.channelOut)
        if (o.lods > in->lod) in->channels[o.channel] += o.coef * in->raw[o.raw];
    for (const MapOut& o : d.mapOut) in->maps[o.map] += o.coef * in->raw[o.raw];
    for (float& v : in->maps) v = std::max(0.0f, std::min(v, 1.0f));
}

MHR_API int MHR_GetJointOutputFloatCount(void* rig) { return rig ? (int)((Rig*)rig)->dna.joints.size() * 9 : 0; }

MHR_API int MHR_GetJointOutputs(void* inst, float* buf, int cap) { return inst ? copyFloats(((Instance*)inst)->joints, buf, cap) : 0; }
MHR_API int MHR_GetBlendShapeOutputs(void* inst, float* buf, int cap) { return inst ? copyFloats(((Instance*)inst)->channels, buf, cap) : 0; }
MHR_API int MHR_GetAnimatedMapOutputs(void* inst, float* buf, int cap) { return inst ? copyFloats(((Instance*)inst)->maps, buf, cap) : 0; }

// 9 floats a joint: neutral translation, rotation, scale (1, 1, 1).
MHR_API int MHR_GetNeutralJointValues(void* rig, float* buf, int cap) {
    if (!rig) return 0;
    std::vector<float> v;
    for (const Joint& j : ((Rig*)rig)->dna.joints) {
        v.insert(v.end(), j.t, j.t + 3);
        v.insert(v.end(), j.r, j.r + 3);
        v.insert(v.end(), 3, 1.0f);
    }
    return copyFloats(v, buf, cap);
}
