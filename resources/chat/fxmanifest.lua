fx_version 'cerulean'
game 'gta5'

description 'Chat, /me, /ooc, /rt, twotter and dark web'

client_script 'client/Solvario.Fivem.Chat.Client.net.dll'
server_script 'server/Solvario.Fivem.Chat.Server.net.dll'

files {
    'client/*.dll',
    'commandSuggestions.json'
}
