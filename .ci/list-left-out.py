# Prints the README's "Not in the build yet" section: each left-out file with the names it waits for.
import re, subprocess, os, sys, collections
os.chdir(os.path.join(os.path.dirname(os.path.abspath(__file__)), '..'))
order = ['Common/Common.csproj','Common.Core/Common.Core.csproj','Common.ZplPrinting/Common.ZplPrinting.csproj',
 'SignalR.Core/SignalR.Core.csproj','Belralio/Belralio.csproj','Wms/Wms.csproj','MobilePlatform/MobilePlatform.csproj',
 'Common.CoreDroid/Common.CoreDroid.csproj','MobilePlatform.Droid/MobilePlatform.Droid.csproj']
subprocess.run(['dotnet','build','Mobility.slnx','-v:q','-nologo'], capture_output=True)
out_md = []
for proj in order:
    s = open(proj).read()
    excl = re.findall(r'<(?:Compile|EmbeddedResource) Remove="([^"]+)"', s)
    if not excl: continue
    stripped = re.sub(r'  <!-- Not in the build yet.*?</ItemGroup>\n', '', s, flags=re.S)
    open(proj,'w').write(stripped)
    try:
        out = subprocess.run(['dotnet','build',proj,'-v:q','-nologo','-clp:ErrorsOnly','-p:BuildProjectReferences=false'], capture_output=True, text=True).stdout
    finally:
        open(proj,'w').write(s)
    pdir = os.path.dirname(proj)
    names = collections.defaultdict(collections.Counter)
    for m in re.finditer(r'^(\S[^\n(]*?)(?:\((\d+),(\d+)\))?\s*: (?:XamlC )?error (\w+): (.*?) \[', out, re.M):
        path, code, msg = m.group(1), m.group(4), m.group(5)
        rel = os.path.relpath(path, pdir) if path.startswith('/') else path
        mm = re.search(r'(src/.*?\.xaml)\.g\.cs$', rel)
        if mm: rel = mm.group(1)
        if rel.endswith('.xaml.cs') and not rel.endswith('.2.xaml.cs'): rel = rel[:-3]
        n = None
        for pat in [r"type or namespace name '([^']+)'", r"name '([^']+)' does not exist", r"'([^']+)' does not exist in the namespace '([^']+)'",
                    r"'([^']+)' does not contain a definition for '([^']+)'", r"Type (\S+) not found", r"'([^']+)' is an ambiguous reference",
                    r"'([^']+)' is a (?:namespace|type) but is used like"]:
            k = re.search(pat, msg)
            if k:
                g = k.groups()
                n = g[1] + '.' + g[0] if 'in the namespace' in pat else ('.'.join(g) if len(g) > 1 else g[0])
                if 'ambiguous' in pat: n = 'ambiguous ' + n
                if 'is used like' in pat: n = 'name clash ' + n
                break
        names[rel][n or code] += 1
    rows = []
    for f in sorted(set(x[:-3] if x.endswith('.xaml.cs') and not x.endswith('.2.xaml.cs') else x for x in excl)):
        c = names.get(f)
        why = ', '.join(f'`{k}`' for k, _ in c.most_common(6)) + (' …' if c and len(c) > 6 else '') if c else 'other left-out files'
        shown = f + ('(.cs)' if f.endswith('.xaml') else '')
        rows.append(f'- `{pdir}/{shown}`: {why}')
    out_md.append(f'\n### {os.path.basename(proj)[:-7]} ({len(rows)})\n' + '\n'.join(rows))
print('\n'.join(out_md))
